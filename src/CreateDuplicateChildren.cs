/*
 * Each time this object is enabled, it makes three copies of every listed object as children of
 * this one, with the source's name.
 */
using System.Collections.Generic;
using UnityEngine;

//Script that duplicates the GameObjects under every block
public class CreateDuplicateChildren : MonoBehaviour
{
    public List<GameObject> list;

    private void OnEnable()
    {
        for(int i = 0; i < list.Count; i++)
        {
            for(int j = 0; j < 3; j++)
            {
                GameObject source = list[i];
                // The source is deactivated while it is cloned, so each copy is created inactive;
                // the source is then switched back on.
                source.SetActive(false);
                GameObject child = Instantiate(source, transform);
                child.name = list[i].name;
                source.SetActive(true);
            }
        }
        
    }
}
