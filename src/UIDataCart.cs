using UnityEngine;

/// <summary>
/// This component can be use to bind some data by its inspector.
/// </summary>
public class UIDataCart : MonoBehaviour
{
    /// <summary>
    /// Set in the inspector; UIButton inherits it to carry data with a click.
    /// </summary>
    public XGlobal.XVariant bindData;
}
