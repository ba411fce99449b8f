using UnityEngine;

/// <summary>
/// Scene singleton: Awake sets the static instance. LateUpdate keeps the camera on its target, from
/// far behind for the local character in play (GameView) and close up for the winner.
/// </summary>
public class DBCamera : MonoBehaviour
{
    public static DBCamera instance;

    public Vector3 GameViewOffset = new Vector3(0, 10, -8);
    public Vector3 CloseUpOffset = new Vector3(0, 3, -4);

    Transform Target;
    bool GameView;

    void Awake()
    {
        instance = this;
    }

    public void SetTarget(Transform _Target, bool _GameView)
    {
        Target = _Target;
        GameView = _GameView;
    }

    void LateUpdate()
    {
        if (Target != null)
        {
            transform.position = Target.position + (GameView ? GameViewOffset : CloseUpOffset);
        }
    }
}
