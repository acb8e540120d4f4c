/*
 * Holds character child objects and sword and shield sprite lists; enabling it does nothing.
 */
using UnityEngine;
using System.Collections.Generic;

public class marker : MonoBehaviour {

    public List<GameObject> CharactersChild;
    public List<Sprite> swords;
    public List<Sprite> shields;


    void OnEnable()
    {
        
        

    }

    

}
