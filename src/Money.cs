/*
 * Declares the delegate types used for Shop's purchase events, plus two standalone enums.
 */
using UnityEngine;
using UnityEngine.UI;


public delegate void PriceFunc(int itemPrice);
public delegate void ShopItemFunc(ShopItem item);
public enum MouseCodeEnum
{
    None, ScrollWheel, X, Y
}

public enum TargetEnum
{
    Height, Distance, PanX, PanY, Pivot
}
