using System.Collections;
using System.Collections.Generic;
using UnityEngine;



//Script für Hintergrund, also es ändert Farbe
public class ChangeColorGradient : MonoBehaviour
{
 
    public List<Color> listColors; //Liste mit Farbe


    public float Limit = 50; // Ab wo Farbe ändern kann



    int colorIndex; // Aktuelle Farbe
    float newLimit = 50; // Abstand bis zur nächsten Farbänderung, wird nach jedem Durchlauf grösser
    SpriteRenderer sprt;
    HighScore gen;


    // Guckt welches Object das SpriteRenderer und HighScore scrpt hat.
    void Start()
    {
        sprt = gameObject.GetComponent<SpriteRenderer>();
        gen = GameObject.FindGameObjectWithTag("Generation").GetComponent<HighScore>();

        // In normal mode, the colour is fixed by the theme index, which must be within the list.
        if (gen.infinite)
        {
            StartCoroutine(DetectChange());
        }
        else
        {
            StartCoroutine(ChangeColor(listColors[gen.theme]));
        }
    }


    // Farbe ändern (nicht instant aber langsam reingleiten...)
    IEnumerator ChangeColor(Color colorTo)
    {
        if (sprt.color != colorTo)
        {
            sprt.color = Color.Lerp(sprt.color, colorTo, 0.1f);
            yield return new WaitForFixedUpdate();
            StartCoroutine(ChangeColor(colorTo));
        }
        yield break;
    }


    // Infinity-Mode spezial (eigentlich gleich wie oben, nur mehr Farben)
    IEnumerator DetectChange()
    {
        if (transform.position.y > Limit)
        {
            colorIndex++;
            if (colorIndex >= listColors.Count) // um nicht aus dem Array zu fallen die Indexnummer zurück setzen.
            {
                colorIndex = 0;
                if (newLimit == 50 )
                {
                    newLimit = 60;
                }
                else if (newLimit == 60)
                {
                    newLimit = 80;
                }
            }
            StartCoroutine(ChangeColor(listColors[colorIndex]));
            Limit += newLimit;
        }
        yield return new WaitForSeconds(0.5f);
        StartCoroutine(DetectChange());
    }
}
