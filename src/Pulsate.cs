using UnityEngine;

/// <summary>
/// Pulses the scale of its object while enabled and puts the first scale back when disabled.
/// </summary>
public class Pulsate : MonoBehaviour
{
    private float magnitude = 0.05f;
    private float speed = 6f;
    private Vector3 startScale;

    private void Awake()
    {
        startScale = transform.localScale;
    }

    private void Update()
    {
        transform.localScale = startScale * (1 + magnitude * (float)System.Math.Sin(Time.time * speed));
    }

    private void OnDisable()
    {
        transform.localScale = startScale;
    }
}
