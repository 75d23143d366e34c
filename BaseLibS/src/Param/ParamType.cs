namespace BaseLibS.Param
{
    /// <summary>
    /// Which side makes the control of a parameter: the parameter form (Standard) or the parameter
    /// itself through <see cref="Parameter.CreateControl"/> (WinForms).
    /// </summary>
    public enum ParamType
    {
        Standard, WinForms
    }
}
