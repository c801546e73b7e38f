using UnityEngine;

public class BaseMono : MonoBehaviour
{
}
