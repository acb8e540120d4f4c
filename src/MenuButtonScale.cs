/*
 * Ties a menu tab button to the MenuCamera on its root. The button is disabled while the camera
 * targets this button's screen, and it sits higher the closer the camera is horizontally.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class MenuButtonScale : MonoBehaviour {

	public Transform destination;
	private MenuCamera cam;
	private Button button;

    private float IphoneXfix;

	void Start () {
		button = GetComponent<Button> ();
		cam = transform.root.GetComponent<MenuCamera> ();

        if(Screen.height / Screen.width > 1.7)
        {
            IphoneXfix = -0.85f;
        }

        // A 1200x1800 screen (ratio 1.5) gives 0.6, and a 1125x2436 screen (about 2.17) gives
        // -0.75. Ratios in between keep the value set by the first test.
        float ratio = (float)Screen.height / (float)Screen.width;

        if(ratio <= 1.601f)
        {
            IphoneXfix = 0.6f;
        }
        else if (ratio >= 2f)
        {
            IphoneXfix = -0.75f;
        }
    }

    // Update is called once per frame
    void Update () {
		
		if (cam.destination == destination.position && button.interactable == true && !cam.settingsActive) 
		{
			button.interactable = false;	
		} 
        else if(cam.destination != destination.position || cam.settingsActive)
        {
            if(button.interactable == false)
            {
                button.interactable = true;
            }
        }


        // Example: with the camera 3 units from the target this gives 1 - 0.1 = 0.9, so y = 0.9 -
        // 6.6 + fix. At 6 or more units away it stays at the floor of 0.8.
        float x = (destination.position.x - transform.root.position.x)/30;
        x = 1 - Mathf.Abs(x);
        if(x > 1)
        {
            x = 1;
        }
        else if(x < 0.8f)
        {
            x = 0.8f;
        }

        transform.localPosition = new Vector3(transform.localPosition.x, x-6.6f + IphoneXfix, 1);

	}
}
