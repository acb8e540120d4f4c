/*
 * Fades a sprite in from transparent to col whenever it is enabled, and fades it out when Opa is
 * called; multy scales both rates.
 */
using UnityEngine;
using System.Collections;

public class OpacityUp : MonoBehaviour {

    public bool UpdateOpa;
    public Color col;
    SpriteRenderer sprt;
    public float multy;

    // Use this for initialization
    void Start ()
    {
        // A value of 0 would freeze both fades, so it falls back to 1.
        if(multy == 0)
        {
            multy = 1;
        }
    }
	void OnEnable () 
	{
        sprt = GetComponent<SpriteRenderer>();
        sprt.color = new Color(0, 0, 0, 0);
        StartCoroutine("Opacity");

    }

    void Update()
    {
        if(UpdateOpa)
        {
            if (sprt.color.a < col.a)
            {
                sprt.color = new Color(col.r, col.g, col.b, Mathf.Lerp(sprt.color.a, col.a, 0.1f * multy));
            }
        }

    }

    /// <summary>
    /// Eases 10 percent times multy toward col's alpha, then restarts itself after the next physics
    /// step, so the fade-in runs until Opa stops it.
    /// </summary>
    IEnumerator Opacity()
    {
        if (sprt.color.a < col.a)
        {
            sprt.color = new Color(col.r,col.g,col.b, Mathf.Lerp(sprt.color.a, col.a, 0.1f*multy));
        }

        yield return new WaitForFixedUpdate();
        StartCoroutine("Opacity");
    }

    public void Opa()
    {
        StopCoroutine("Opacity");
        StartCoroutine(OpaDown());
    }

    IEnumerator OpaDown()
    {
        var sprt = GetComponent<SpriteRenderer>();
        while (sprt.color.a > 0)
        {
            // Alpha drops by 0.05 times multy per physics step; at multy 1, full alpha fades out
            // in 20 steps.
            sprt.color = new Color(col.r, col.g, col.b, sprt.color.a - 0.05f * multy);

            yield return new WaitForFixedUpdate();
        }

        if(sprt.color.a <= 0)
        {
            sprt.color = new Color(sprt.color.r, sprt.color.g, sprt.color.b, 0);
        }
    }
    

}
