/*
 * Fills one row of a four-player table. SetImage sets the icon and resets every count to 0, and
 * SetValues writes each player's value, colouring the highest in green with rich-text tags and
 * adding a green total.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class StatisticsRow : MonoBehaviour
{
	public Image itemImage;

	public Text playerOneCount;

	public Text playerTwoCount;

	public Text playerThreeCount;

	public Text playerFourCount;

	public Text totalCount;

	/// <summary>
	/// Resets all five labels to 0, so calling it after SetValues clears the values shown.
	/// </summary>
	public void SetImage(Sprite imgSprite)
	{
		itemImage.sprite = imgSprite;
		playerOneCount.text = 0.ToString();
		playerTwoCount.text = 0.ToString();
		playerThreeCount.text = 0.ToString();
		playerFourCount.text = 0.ToString();
		totalCount.text = 0.ToString();
	}

	public void SetValues(int pOneValue, int pTwoValue, int pThreeValue, int pFourValue)
	{
		string playerOneText = pOneValue.ToString();
		string playerTwoText = pTwoValue.ToString();
		string playerThreeText = pThreeValue.ToString();
		string playerFourText = pFourValue.ToString();
		// Every player equal to the maximum is highlighted, so ties all turn green; e.g. 4, 7, 7,
		// 2 greens players two and three, and an all-zero row greens all four.
		int best = Max(pOneValue, pTwoValue, pThreeValue, pFourValue);
		if (pOneValue == best)
		{
			playerOneText = "<color=#00ff00ff>" + pOneValue + "</color>";
		}
		if (pTwoValue == best)
		{
			playerTwoText = "<color=#00ff00ff>" + pTwoValue + "</color>";
		}
		if (pThreeValue == best)
		{
			playerThreeText = "<color=#00ff00ff>" + pThreeValue + "</color>";
		}
		if (pFourValue == best)
		{
			playerFourText = "<color=#00ff00ff>" + pFourValue + "</color>";
		}
		playerOneCount.text = playerOneText;
		playerTwoCount.text = playerTwoText;
		playerThreeCount.text = playerThreeText;
		playerFourCount.text = playerFourText;
		// The total is always green, e.g. 4, 7, 7, 2 shows 20.
		totalCount.text = "<color=#00ff00ff>" + (pOneValue + pTwoValue + pThreeValue + pFourValue) + "</color>";
	}

	/// <summary>
	/// Largest of the given values via LINQ; SetValues always passes four, so the array is never
	/// empty.
	/// </summary>
	private int Max(params int[] numbers)
	{
		return numbers.Max((int n) => n);
	}
}
