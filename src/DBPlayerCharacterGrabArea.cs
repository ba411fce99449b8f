/*
 * Trigger zone that tracks at most one unlocked DBInteractiveObject as ObjectInRange and
 * highlights it. An object entering while another is tracked is ignored. Exiting clears the field
 * only when the tracked object itself leaves, so an ignored object stays unnoticed until it enters
 * again.
 */
using UnityEngine;

public class DBPlayerCharacterGrabArea : MonoBehaviour
{
    public DBInteractiveObject ObjectInRange { get; private set; }
    [SerializeField] private DBPlayerCharacterSlot Slot; // This Lets me grab everything, like barrels, crates, taken enemies etc

    private void OnTriggerEnter(Collider other)
    {
        var InterObject = other.GetComponent<DBInteractiveObject>();// Can grab and enemy
        if (InterObject)
        {
            if (InterObject.Locked == false)
            {
                if (ObjectInRange == null)
                {
                    ObjectInRange = InterObject;
                    ObjectInRange.Highlight(true);
                }
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (ObjectInRange != null)
        {
            var InterObject = other.GetComponent<DBInteractiveObject>();// Can grab and enemy
            if (InterObject)
            {
                if (ObjectInRange == InterObject)
                {
                    ObjectInRange.Highlight(false);
                    ObjectInRange = null;
                }
            }     
        }
    }
}
