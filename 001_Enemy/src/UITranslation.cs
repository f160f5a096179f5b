/*
 * Keeps a UI Text showing the translation for theKey by fetching it again every frame.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof (UnityEngine.UI.Text))]
public class UITranslation : MonoBehaviour 
	{
	public string theKey = "IDS_KEY";
	private Text theTextComponent;
	private bool initialised = false;

    bool Initialise()
		{
		if (!initialised)
			{
            theTextComponent = GetComponent<Text>();
			initialised = true;
			// The text is blanked on first initialisation, so the design-time text is not shown
			// before the first Update fills it.
			theTextComponent.text = string.Empty;
			}
		return initialised;
		}	
	
	void Awake ()
	{
		Initialise();
	}
	
	void Start ()
	{
		Initialise();
	}


	void Update () 
		{
		if (!initialised)
			{
			Initialise();
			}
		
	    if (theTextComponent)
		{
		theTextComponent.text = ZenraVik.Platform.GetTranslation(theKey);
		}
		
	}
}
