using UnityEngine;


/// <summary>
/// Draws a slider inside a bordered bar from sliderAmount (position 0..1) and sliderSize (length
/// share 0..1), recalculated every frame from the background rect.
/// </summary>
public class Aaero_ScrollBar : MonoBehaviour {

	public enum Orientation {
		horizontal = 0, vertical = 1
	}
	public Orientation orientation = Orientation.horizontal; 
	
	public UnityEngine.UI.Image background;											//The background sprite of the scroll bar
	public UnityEngine.UI.Image slider;												//The actual slider of the scroll bar
	public UnityEngine.UI.Text sliderLabel;											//An optional text label in our case for "67%" indicating position

	
	[Range(0.0f, 1.0f)]
	public float sliderAmount;														//Variable indicating position of the slider (0 strt, 1 end) 
	
	public float sliderSize = 0.1f;													//Fraction of the scroll bar the slider takes up. Convention is that it always scales up towards the end
	public float borderSize = 0.1f;													//Fraction of scroll bar around the rim it draws (without scaling the slider)
	public bool invertVertical = true;												//Whether to "flip" vertical bars
	
	public void SetSliderSize(float proportionOfBar) {	//Proportion of the scroll bar the slider takes up. Convention is that it always scales up towards the end
		sliderSize = Mathf.Clamp01(proportionOfBar);
	}
	public void SetSliderText(string txt) {	//Optional text label in our case for "67%" indicating position
		if (sliderLabel != null) {
			sliderLabel.text = txt;
		}
	}
	
	public void SetProportion(float proportion) {	//Slider position 0.0 indicating start, 1.0 end
		sliderAmount = Mathf.Clamp(proportion, 0.0f, 1.0f);
	}
	public void SetPercentage(float percentage) {	//Slider position 0.0 indicating start, 100.0 end
		SetProportion(percentage / 100.0f);
	}

	/// <summary>
	/// A count of zero or less leaves the size unchanged; 4 items gives a slider a quarter of the
	/// travel.
	/// </summary>
	public void ScaleSliderBasedOnNumberOfItems(int numItems) {					//Set the size of the slider relative to its travel given the number of items is the sequence it represents (so that its clear when the user has scrolled to an end)
		if (numItems > 0) {
			sliderSize = 1.0f / numItems;
		}
	}
	public void ScaleSliderBasedOnFractionOfTravel(float fraction) {			//Directly set the size of the slider
		sliderSize = Mathf.Clamp01(fraction);
	}
	/// <summary>
	/// Maps the index onto 0..1 against the last index, e.g. index 3 of 7 gives 0.5; with one item
	/// or none the position is left unchanged.
	/// </summary>
	public void SetNofM_ZeroIndexed(int zeroBasedIndex, int itemCount) {		//Set the position of the slider based on being on item zeroBasedIndex from itemCount items (this function maps these to the slider start..end)
		int lastItemIndex = Mathf.Max(0, itemCount - 1);
		if (lastItemIndex > 0) {
			zeroBasedIndex = Mathf.Clamp(zeroBasedIndex, 0, lastItemIndex);
			SetProportion((float)zeroBasedIndex / (float)lastItemIndex);
		}
	}

	//Unity
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		if (background != null && slider != null){
			//Read the sprite basic size
			var rt = background.rectTransform.transform as RectTransform;
			Vector2 size = new Vector2(rt.rect.width, rt.rect.height);
			float barWidth = 0; //The thickness of the bar across the direction of travel
			float sliderWidth = 0, sliderHeight = 0; //The size of the slider
			float borderPixels = 0;	//The thickness of the bar border
			float scrollingMaterial = 0; //The length of bar inside the border along which the slider travels
			float remainingTravel = 0; //The amount of bar left to scroll once the slider's own length is taken off
			Vector2 offset = new Vector2(0, 0); //Vector to be added to the start position of the slider in response ot its travel
			if (orientation == Orientation.horizontal) {	//Orientation dependent calculations...
				barWidth = size.y;
				// The border is a fraction of the bar thickness and is used on all sides, e.g. 20
				// high with 0.1 gives 2 units on every edge.
				borderPixels = barWidth * borderSize;
				scrollingMaterial = size.x - 2 * borderPixels;
				sliderWidth = scrollingMaterial * sliderSize;
				sliderHeight = size.y - 2 * borderPixels;
				remainingTravel = scrollingMaterial - sliderWidth;
				offset = new Vector2(remainingTravel * sliderAmount, 0);
				
			} else {
				barWidth = size.x;
				borderPixels = barWidth * borderSize;
				scrollingMaterial = size.y - 2 * borderPixels;
				sliderWidth = size.x - 2 * borderPixels;
				sliderHeight = scrollingMaterial * sliderSize;
				remainingTravel = scrollingMaterial - sliderHeight;
				// Inverted vertical bars put position 0 at the top, so a list at its start shows
				// the slider at the top.
				if (invertVertical) {
					offset = new Vector2(0, remainingTravel * (1 - sliderAmount));
				} else {
					offset = new Vector2(0, remainingTravel * sliderAmount);
				}
			}
			
			//Rescale slider...
			Vector2 newSize = new Vector2(sliderWidth, sliderHeight); //The size of the slider we start with
			slider.rectTransform.sizeDelta = newSize;
			
			//Calculate the new position of the slider... 
			Vector2 originalSliderPosition = new Vector2(borderPixels, borderPixels) + new Vector2(sliderWidth, sliderHeight) * 0.5f; //With unchanged relative local pivots the original slider position is centered at half its width, height from the bottom left corner of the bar
			slider.rectTransform.localPosition = originalSliderPosition + offset;
			
			if (sliderLabel != null) {
				// Adding 0.5 rounds to the nearest whole percent, e.g. 0.666 shows 67%.
				sliderLabel.text = string.Format("{0}%", (int)(.5f + sliderAmount * 100));
			}
			
		}
	}
}
