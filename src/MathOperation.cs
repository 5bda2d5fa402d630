namespace NationalInstruments.InstrumentFramework.Scope
{
    /// <summary> Represents the arithmetic a math channel applies, sample by sample, to its two sources. </summary>
    public enum MathOperation
    {
        Add,
        Subtract,
        Multiply,
        Divide,
        AddOverTwo,
        SubtractOverTwo
    }
}
