// The framework's camera follower: the dungeon's camera glides after its target, the hero.
using UnityEngine;

public class FollowRole : MonoBehaviour
{
    /// <summary>Each frame the camera closes Speed * deltaTime of its gap to the target; within Near it is there.</summary>
    const float Speed = 8f;
    const float Near = 0.05f;

    public Transform Target;

    /// <summary>Half the height of the world that the camera shows.</summary>
    public void SetSize(float size)
    {
        GetComponent<Camera>().orthographicSize = size;
    }

    /// <summary>True when there is nothing to follow or the camera is over its target.</summary>
    public bool IsFollowFinished()
    {
        if (Target == null)
        {
            return true;
        }
        Vector3 gap = Target.position - transform.position;
        return Mathf.Abs(gap.x) < Near && Mathf.Abs(gap.y) < Near;
    }

    void LateUpdate()
    {
        if (Target == null)
        {
            return;
        }
        Vector3 p = transform.position;
        Vector3 t = Target.position;
        float k = Mathf.Min(1f, Speed * Time.deltaTime);
        if (IsFollowFinished())
        {
            k = 1f;
        }
        transform.position = new Vector3(p.x + (t.x - p.x) * k, p.y + (t.y - p.y) * k, p.z);
    }
}
