// Stand-in for the outline effect asset's cakeslice.Outline: an outline around the object that is
// shown while the component is enabled. Nothing is drawn; the example host's screen names it.
using UnityEngine;

namespace cakeslice
{
    public class Outline : MonoBehaviour
    {
    }
}
