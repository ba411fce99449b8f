using UnityEngine;
using UnityEngine.UI;

public class DBMainGameUIMoreBarrels : MonoBehaviour
{

    [SerializeField]
    private Text Label;
    [SerializeField]
    private Image Panel;

    private float CurrentTime = 0;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Counts down from 2. The alpha is min(1, CurrentTime), so the panel stays opaque for 1 s
        // and then fades over 1 s.
        if(CurrentTime > 0)
        CurrentTime -= Time.deltaTime;

        Label.color = new Color(1, 1, 1, Mathf.Min(1,CurrentTime));
        Panel.color = new Color(1, 1, 1, Mathf.Min(1, CurrentTime));
    }

    internal void Announce()
    {
        CurrentTime = 2;
    }
}
