/*
 * Switches menu tabs. Every TabSelect entry is hidden, every tab button is made clickable at the
 * resting height, and then this tab is disabled and brought forward.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TabScript : MonoBehaviour
{
    public List<GameObject> TabSelect;
    public List<GameObject> Tabs;

    public GameObject charaListObj;
    public GameObject swordListObj;
    MenuCamera cam;
    void Start()
    {
        cam = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<MenuCamera>();
    }

    public void Tab(int tab)
    {
        for (int i=0; i<TabSelect.Count;i++)
        {
            TabSelect[i].SetActive(false);
        }
        for (int i = 0; i < Tabs.Count; i++)
        {
            Tabs[i].GetComponent<Button>().interactable = true;
            Tabs[i].transform.localPosition = new Vector3(Tabs[i].transform.localPosition.x, 2.94f, 0.9f);
        }
        this.GetComponent<Button>().interactable = false;
        // Sits lower than the resting 2.94 and at z -11 rather than 0.9.
        transform.localPosition = new Vector3(transform.localPosition.x, 2.853f, -11f);
        TabSelect[tab].SetActive(true);
        // Tab 0 points SelectCharacterLevel at the character list, and any other index points it
        // at the sword list.
        if (tab == 0)
        {
            transform.root.GetComponent<SelectCharacterLevel>().panelToMove = charaListObj;
        }
        else
        {
            transform.root.GetComponent<SelectCharacterLevel>().panelToMove = swordListObj;
        }
        // Called after panelToMove is set, so it acts on the newly chosen list.
        transform.root.GetComponent<SelectCharacterLevel>().SwitchDestination();
    }
}
