/*
 * Shows a two-digit discount badge on an icon; the badge is hidden at startup and shown only for
 * positive percentages.
 */
using UnityEngine;

public class IconTemplate : MonoBehaviour 
{
	public DiscountInfo _discount;
	
	[System.Serializable]
	public class DiscountInfo
	{
		public Transform _root;
		public AtlasMappedSprite _firstNum;
		public AtlasMappedSprite _SecondNum;
	}
	
	public void Awake()
	{
		if(_discount != null && _discount._root != null)
		{
			_discount._root.gameObject.SetActive(false);
		}
	}
	
	public void SetDiscountValue(int i_nPercent)
	{
		// The digits come from integer division and remainder, so 35 shows tiles 3 and 5. Zero or
		// a negative value hides the badge.
		if(i_nPercent > 0)
		{
			_discount._firstNum.TileIndex = i_nPercent / 10;
			_discount._SecondNum.TileIndex = i_nPercent % 10;
			_discount._root.gameObject.SetActive(true);
		}
		else
		{
			_discount._root.gameObject.SetActive(false);
		}
	}
}
