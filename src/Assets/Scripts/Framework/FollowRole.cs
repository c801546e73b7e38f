using UnityEngine;

//地牢的相机 跟随英雄
public class FollowRole : MonoBehaviour
{
    //每帧缩小与目标距离的Speed*deltaTime,小于Near即到达
    const float Speed = 8f;
    const float Near = 0.05f;

    public Transform Target;

    //size为相机显示范围高度的一半
    public void SetSize(float size)
    {
        GetComponent<Camera>().orthographicSize = size;
    }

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
