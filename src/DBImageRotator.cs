/*
 * Spins its object about the Z axis at 100 degrees per second.
 */
using UnityEngine;

public class DBImageRotator : MonoBehaviour
{
    void Update()
    {
        transform.Rotate(0, 0, 100 * Time.deltaTime);
    }
}
