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
		string oldValue = pOneValue.ToString();
		string oldValue2 = pTwoValue.ToString();
		string oldValue3 = pThreeValue.ToString();
		string oldValue4 = pFourValue.ToString();
		int num = Max(pOneValue, pTwoValue, pThreeValue, pFourValue);
		if (pOneValue == num)
		{
			oldValue = "<color=#00ff00ff>" + pOneValue + "</color>";
		}
		if (pTwoValue == num)
		{
			oldValue2 = "<color=#00ff00ff>" + pTwoValue + "</color>";
		}
		if (pThreeValue == num)
		{
			oldValue3 = "<color=#00ff00ff>" + pThreeValue + "</color>";
		}
		if (pFourValue == num)
		{
			oldValue4 = "<color=#00ff00ff>" + pFourValue + "</color>";
		}
		playerOneCount.text = oldValue;
		playerTwoCount.text = oldValue2;
		playerThreeCount.text = oldValue3;
		playerFourCount.text = oldValue4;
		totalCount.text = "<color=#00ff00ff>" + (pOneValue + pTwoValue + pThreeValue + pFourValue) + "</color>";
	}

	private int Max(params int[] numbers)
	{
		return numbers.Max((int n) => n);
	}
}
