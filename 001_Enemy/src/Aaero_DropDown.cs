using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using ZenraVik;

/// <summary>
/// Menu pick-list: shows visibleItemCount entries around currentSelection, moves with auto-repeat,
/// and reports highlight changes, selection and backing out through the registered callbacks.
/// </summary>
public class Aaero_DropDown : MonoBehaviour {

	#region Declarations and accessors

	//Callback delegate types
	public delegate void OnSelectionDelegate_I_I(int returnValue, int userValue);											//returnid, userid
	public delegate void OnSelectionDelegate_I_IS(int returnValue, int userValue, string userString);						//returnid, userid, userstring
	public delegate void OnSelectionDelegate_I_S(int returnValue, string userString);										//returnid, userstring
	public delegate void OnSelectionDelegate_S_I(string returnString, int userValue);										//returnstring, userid
	public delegate void OnSelectionDelegate_S_IS(string returnString, int userValue, string userString);					//returnstring, userid, userstring
	public delegate void OnSelectionDelegate_S_S(string returnString, string userString);									//returnstring, userstring
	public delegate void OnSelectionDelegate_IS_I(int returnValue, string returnString, int userValue);						//returnid, returnstring, userid
	public delegate void OnSelectionDelegate_IS_IS(int returnValue, string returnString, int userValue, string userString);	//returnid, returnstring, userid, userstring
	public delegate void OnSelectionDelegate_IS_S(int returnValue, string returnString, string userString);					//returnid, returnstring, userstring

	//Callback delegate types
	public delegate void OnHighlightDelegate_IS_S(int returnValue, string returnString, string userString);					//returnid, returnstring, userstring

	//Callback delegate pointers
	private event OnSelectionDelegate_I_I onSelection_I_I;
	private event OnSelectionDelegate_I_IS onSelection_I_IS;
	private event OnSelectionDelegate_I_S onSelection_I_S;
	private event OnSelectionDelegate_S_I onSelection_S_I;
	private event OnSelectionDelegate_S_IS onSelection_S_IS;
	private event OnSelectionDelegate_S_S onSelection_S_S;
	private event OnSelectionDelegate_IS_I onSelection_IS_I;
	private event OnSelectionDelegate_IS_IS onSelection_IS_IS;
	private event OnSelectionDelegate_IS_S onSelection_IS_S;

	//Callback delegate pointers
	private event OnHighlightDelegate_IS_S onHighlight_IS_S;

	public struct listItem {
		public string	text;	//The text label of the item on the list
		public int		id;		//Its associated numeric id
	}

	private Aaero_ScrollBar		itemScrollBar;					//The scroll bar, usually scrolling the list. If attached (i.e. not null) we will adjust the scrollbar to indicate position
	
	private int					selectionReturnValue;			//Number returned in an OnSelection... callback
	private string				selectionReturnString;			//String returned in any OnSelection... callback
	private int				 	selectionUserValue;				//Optional number returned in an OnSelection... callback
	private string				selectionUserString;			//Optional string returned in an OnSelection... callback

	private int					highlightReturnValue;			//Number returned in an OnHighlight... callback
	private string				highlightReturnString;			//String returned in any OnHighlight... callback
	private int					highlightUserValue;				//Optional number returned in an OnHighlight... callback
	private string				highlightUserString;			//Optional string returned in an OnHighlight... callback

	/// <summary>
	/// Each overload replaces only its own delegate, so several callback shapes can be active at
	/// once; the user value and string are shared by all of them, so the last overload called sets
	/// what every callback receives.
	/// </summary>
	public void SetReturnCallback(OnSelectionDelegate_I_I onSelectionCallback, int userValue) {
		this.onSelection_I_I = onSelectionCallback;
		this.selectionUserValue = userValue;
	}
	public void SetReturnCallback(OnSelectionDelegate_I_IS onSelectionCallback, int userValue, string userString) {
		this.onSelection_I_IS = onSelectionCallback;
		this.selectionUserValue = userValue;
		this.selectionUserString = userString;
	}
	public void SetReturnCallback(OnSelectionDelegate_I_S onSelectionCallback, string userString) {
		this.onSelection_I_S = onSelectionCallback;
		this.selectionUserString = userString;
	}
	public void SetReturnCallback(OnSelectionDelegate_S_I onSelectionCallback, int userValue) {
		this.onSelection_S_I = onSelectionCallback;
		this.selectionUserValue = userValue;
	}
	public void SetReturnCallback(OnSelectionDelegate_S_IS onSelectionCallback, int userValue, string userString) {
		this.onSelection_S_IS = onSelectionCallback;
		this.selectionUserValue = userValue;
		this.selectionUserString = userString;
	}
	public void SetReturnCallback(OnSelectionDelegate_S_S onSelectionCallback, string userString) {
		this.onSelection_S_S = onSelectionCallback;
		this.selectionUserString = userString;
	}
	public void SetReturnCallback(OnSelectionDelegate_IS_I onSelectionCallback, int userValue) {
		this.onSelection_IS_I = onSelectionCallback;
		this.selectionUserValue = userValue;
	}
	public void SetReturnCallback(OnSelectionDelegate_IS_IS onSelectionCallback, int userValue, string userString) {
		this.onSelection_IS_IS = onSelectionCallback;
		this.selectionUserValue = userValue;
		this.selectionUserString = userString;
	}
	public void SetReturnCallback(OnSelectionDelegate_IS_S onSelectionCallback, string userString) {
		this.onSelection_IS_S = onSelectionCallback;
		this.selectionUserString = userString;
	}


	/// <summary>
	/// Only one highlight listener is kept; a second call replaces the first.
	/// </summary>
	public void SetHighlightCallback(OnHighlightDelegate_IS_S onHighlightCallback, string userString) {
		this.onHighlight_IS_S = onHighlightCallback;	
		this.highlightUserString = userString;
	}

	#endregion //Declarations and accessors


	#region Item list management

	public UnityEngine.UI.Text titleTextObject;						//The title text object
	public UnityEngine.GameObject itemListObject;					//An optional parent object for the list - if set, other elements are parented off this one instead of off root

	public Font font;												//The font for all the text
	public int visibleItemCount = 5;								//How many items are displayed simultaneously. Fixed at 5
	private float upPressed;										//Auto repeat management
	private float downPressed;										//Auto repeat management

	private int currentSelection;									//Select item, in the item list, index 0.. (not the Id!!)
	private List<listItem> itemList;								//The list of items

	private float visibleItemHeight = 0.0f;							//The height (transform space) of each of the visible item strings...
	private GameObject[] visibleEntries;							//... the game objects where each is drawn...

	private GameObject highlight;									//... a gameObject that is optional used as highlight over the currently selected item

	//Public interface for the list of items
	public void AddItem(string text, int id) {	//Both text, which user sees and a numeric id may be a lookup in some other array. Id is issued to call backs and so can be used to return a value
		// Items are dropped silently until ClearList has created the list, so ClearList must be
		// called before the first AddItem.
		if (itemList != null) {
			listItem item;
			item.id = id;
			item.text = text;
			itemList.Add(item);
		}
	}
	/// <summary>
	/// Sends a highlight callback for the current selection, so a preview listener gets the first
	/// item once the list is filled.
	/// </summary>
	public void LastItemAdded() {	//Supplementary call so that when you fill the list with multiple calls to AddItem you can indicate whn you are done
		IssueHighlightCallback();
	}

	public void SetTitle(string newTitle) {
		if (titleTextObject != null)
			titleTextObject.text = newTitle;
	}

	#endregion //Item list management

	#region Unity callbacks
	
	/// <summary>
	/// Resetting the controller on enable keeps a button held when the menu opened from acting at
	/// once as a select or back inside it.
	/// </summary>
	void OnEnable() {	//Unity
		ZenraVik.Controller c = ZenraVik.Platform.GetPlayer1Controller();
		if (c != null) {
			c.Reset();
			IssueHighlightCallback();
		}
	}
	void OnDisable() {	//Unity
		ZenraVik.Controller c = ZenraVik.Platform.GetPlayer1Controller();
		if (c != null) {
			c.Reset();
		}
	}
	
	#endregion //Unity callbacks

	#region List item creation
	/// <summary>
	/// Entries are stacked downward from the centre: with 5 entries, entry 0 sits at +2 item
	/// heights and entry 4 at -2, so the offset of 2 assumes visibleItemCount is 5.
	/// </summary>
	private void CreateVisibleEntry(int entryNo) { //create the displayable (but not yet populated with text) drawables
		if (visibleEntries != null) {
			Transform parent = transform;
			if (itemListObject != null) {
				parent = itemListObject.transform;
			}
			GameObject gameObject = visibleEntries[entryNo];

			RectTransform rt = parent.transform as RectTransform;
			float width = rt.rect.width;
			float height = rt.rect.height;
			// Each entry gets an equal share of the parent height, e.g. 250 units over 5 entries
			// gives 50 per entry.
			visibleItemHeight = height / visibleItemCount;

			float vPosn = (2 - entryNo) * visibleItemHeight;

			RectTransform rectTransform;

			// The highlight is created before entry 0, so it comes earlier in the sibling order
			// and draws under the text.
			if (entryNo == 0) {	//Create the optional highlight drawable for the current selection 
				highlight = new GameObject("-Entry Highlight-", new Type[] { typeof(RectTransform) });
				highlight.transform.SetParent(parent);
				highlight.transform.localScale = new Vector3(1, 1, 1);
				highlight.transform.localPosition = new Vector3(0, vPosn, 0);
				
				rectTransform = highlight.transform as RectTransform;
				
				rectTransform.sizeDelta = new Vector2(width, visibleItemHeight);
				
				Image image = highlight.AddComponent<Image>();
				image.color = Color.white;
			}
			//Create the contents for this drawable
			gameObject = new GameObject("Visible entry: " + (entryNo + 1), new Type[] { typeof(RectTransform) });
			
			gameObject.transform.SetParent(parent);
			gameObject.transform.localScale = new Vector3(1, 1, 1);
			gameObject.transform.localPosition = new Vector3(0, vPosn, 0);
			
			rectTransform = gameObject.transform as RectTransform;
			
			// The text box is 60% of the slot height, leaving a margin inside the highlight bar.
			rectTransform.sizeDelta = new Vector2(width, visibleItemHeight * .6f);
			
			Text text = gameObject.AddComponent<Text>();
			text.font = font;
			text.resizeTextForBestFit = true;
			text.text = string.Empty;
			text.color = new Color(0, 0, 0, .7f);
			text.alignByGeometry = true;
			text.alignment = TextAnchor.MiddleCenter;

			visibleEntries[entryNo] = gameObject; //Store all the newly created components for this drawable

		} else
			Debug.LogError("visibleEntries is null");
	}

	#endregion //List item creation


	#region EventInterface Kit
	/// <summary>
	/// Entries are built once here from the size of the parent rect at Awake, so later resizing or
	/// changing visibleItemCount does not rebuild them.
	/// </summary>
	void Awake () {
		itemScrollBar = GetComponentInChildren<Aaero_ScrollBar>(true);	//The scroll bar, usually scrolling the list. If attached (i.e. not null) we will adjust the scrollbar to indicate position

		//Create visibleItemCount drawable items, where the accummulated list information will be displayed
		visibleEntries = new GameObject[visibleItemCount];
		for (int vi = 0; vi < visibleItemCount; vi++) {
			CreateVisibleEntry(vi);
		}
	}
	public void ClearList() {
		itemList = new List<listItem>();	//The list items, complete with numeric id and text
		currentSelection = 0;
	}
	void Start () {	//Unity
	}

	#endregion //EventInterface Kit

	#region Update - parts

	private void UpdateScrollBar(int displayTopItem) {
		//Update the scroll bar with current position information, given the top item displayed is item[displayTopItem]...
		if (itemScrollBar != null && itemList != null) {
			// The scroll range counts top positions, not items: 12 items with 5 visible gives 8
			// positions (tops 0..7); Max keeps it at least 1 when the list is shorter than the
			// view.
			itemScrollBar.SetNofM_ZeroIndexed(displayTopItem, Mathf.Max(1, itemList.Count - (visibleItemCount - 1)));
			if (itemList.Count > 0)
				itemScrollBar.ScaleSliderBasedOnFractionOfTravel((float) visibleItemCount / (float) itemList.Count);
			else
				itemScrollBar.ScaleSliderBasedOnFractionOfTravel(1.0f);
		}
	}

	//Called from Update(), this draws the collection of items into the displayable areas, notices which ofthe items is selected and draws the optional underlay to highlight the current selection
	private void UpdateListDisplay() {
		if (itemList != null) {
			// The selection is kept at the top row until the list end is reached, then the view
			// stops and the highlight moves down: 12 items, selection 9 gives top 7.
			int topItem = Mathf.Max(0, Mathf.Min(currentSelection, itemList.Count - visibleItemCount));	//Calculate top of the visible part of the item display...
			// The loop stops at 5 regardless of visibleItemCount, and rows past the list end keep
			// whatever text they last showed.
			for (int vi = 0, ii = topItem; vi < 5 && ii < itemList.Count; vi++, ii++) {	//For each visible item
				GameObject gameObject = visibleEntries[vi];
				Text text = gameObject.GetComponent<Text>();
				text.text = itemList[ii].text;	//Draw the corresponding text item...
				if (ii == currentSelection) {	//And if this is the current selection...
					float vPosn = (2 - vi) * visibleItemHeight;	//Move the highlight to under the current item 
					Vector3 pos = highlight.transform.localPosition;
					pos.y = vPosn;
					highlight.transform.localPosition = pos;
					text.color = Color.black;
				} else
					text.color = new Color(0, 0, 0, .7f); //Non-selected text is a little see through   	
			}
			UpdateScrollBar (topItem);
		}
	}

	
	#endregion

	#region The Update() and its parts
	private void IssueReturnCallback() {
		if (onSelection_I_I != null) {
			onSelection_I_I(selectionReturnValue, selectionUserValue);
		}
		if (onSelection_I_IS != null) {
			onSelection_I_IS(selectionReturnValue, selectionUserValue, selectionUserString);
		}
		if (onSelection_I_S != null) {
			onSelection_I_S(selectionReturnValue, selectionUserString);
		}
		if (onSelection_S_I != null) {
			onSelection_S_I(selectionReturnString, selectionUserValue);
		}
		if (onSelection_S_IS != null) {
			onSelection_S_IS(selectionReturnString, selectionUserValue, selectionUserString);
		}
		if (onSelection_S_S != null) {
			onSelection_S_S(selectionReturnString, selectionUserString);
		}
		if (onSelection_IS_I != null) {
			onSelection_IS_I(selectionReturnValue, selectionReturnString, selectionUserValue);
		}
		if (onSelection_IS_IS != null) {
			onSelection_IS_IS(selectionReturnValue, selectionReturnString, selectionUserValue, selectionUserString);
		}
		if (onSelection_IS_S != null) {
			onSelection_IS_S(selectionReturnValue, selectionReturnString, selectionUserString);
		}
	}

	//Each time the selection changes issue a highlight callback to any listener, e.g. someone who needs to show the corresponding item somewhere else as a preview
	private void IssueHighlightCallback() {
		// Skips the callback when the list is empty or the selection is past its end.
		if (itemList != null && itemList.Count > currentSelection) {
	 		highlightReturnValue = itemList[currentSelection].id;
			highlightReturnString = itemList[currentSelection].text;
			if (onHighlight_IS_S != null) {
				onHighlight_IS_S(highlightReturnValue, highlightReturnString, highlightUserString);
			}
		}
	}

	//Unity per frame callback, handles the user input
	void Update() {
		ZenraVik.Controller c = ZenraVik.Platform.GetPlayer1Controller();
		if (c != null) {
			// The selection is sent on release, not press, so the press that opened this menu
			// cannot also choose an item.
			if (c.SelectReleased || Input.GetKeyUp(KeyCode.Space) || Input.GetKeyUp(KeyCode.Return)) {
				//Report the current item as the selection using all the callbacks
				selectionReturnValue = itemList[currentSelection].id;
				selectionReturnString = itemList[currentSelection].text;
				IssueReturnCallback();
			}
			if (c.DPadDown || Input.GetKey(KeyCode.DownArrow)) {
				// The first press moves at once, then holding repeats every 0.2 s as the timer
				// below runs down; letting go clears the timer so the next press acts at once.
				if (downPressed < 0.001f) {	//With auto repeat request for the next selection if this isn't the last
					if (currentSelection + 1 < itemList.Count) {
						currentSelection++;
						IssueHighlightCallback();
					}
					downPressed = 0.2f;
				}
			} else
				downPressed = 0.0f;
			if (c.DPadUp || Input.GetKey(KeyCode.UpArrow)) {
				if (upPressed < 0.001f) {	//With auto repeat request for the last selection if this isn't the first
					if (currentSelection > 0) {
						currentSelection--;
						IssueHighlightCallback();
					}
					upPressed = 0.2f;
				}
			} else
				upPressed = 0.0f;
			
			// Back uses GetKey, not a key-up, so holding Escape reports -1 on every frame until
			// the listener closes or disables the menu.
			if (c.BackPressed || Input.GetKey(KeyCode.Escape)) {
				//Report going back as a return value of -1 and an empty string using all the callbacks
				selectionReturnValue = -1;
				selectionReturnString = string.Empty;
				IssueReturnCallback();
			}
			// The timers count down after the input checks, so a value set this frame is already
			// reduced by this frame's time.
			upPressed = Mathf.Max(0.0f, upPressed - Time.deltaTime);
			downPressed = Mathf.Max(0.0f, downPressed - Time.deltaTime);
		}
		// The display is redrawn every frame even with no controller, so changes to the list made
		// from code still show.
		UpdateListDisplay();
	}
	#endregion //Update() and its parts
}
