/*
 * Holds the parts of a HUD build button: the Button itself, its Image and label Text, and the Text
 * of the tooltip shown beside it.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipButton : MonoBehaviour {
	public Button button;
	public Image buttonImage;
	public Text buttonText;
	public Text tooltipText;
}
