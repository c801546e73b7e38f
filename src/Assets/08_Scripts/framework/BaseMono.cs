// The framework's base of the game's scene objects (BaseObject, LevelGenerator).
using UnityEngine;

public class BaseMono : MonoBehaviour
{
}
