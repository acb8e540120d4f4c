using UnityEngine;
using UnityEngine.UI;

public class SkipMasking : MonoBehaviour
{
}
