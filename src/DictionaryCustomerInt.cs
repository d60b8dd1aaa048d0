/*
 * Serializable holder for one customer ID, marked with the Customer attribute.
 */
using PixelCrushers.CustomEnum;
using System;
using UnityEngine;

[Serializable]
public class DictionaryCustomerInt
{
    [Customer] public int CustomerID;
}
