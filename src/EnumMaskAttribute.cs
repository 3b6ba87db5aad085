/*
 * Marker attribute for fields, allowed once per field, carrying no data.
 */
using UnityEngine;

[System.AttributeUsage(System.AttributeTargets.Field, AllowMultiple = false)]
public class EnumMaskAttribute : PropertyAttribute
{
    public EnumMaskAttribute() { }
}
