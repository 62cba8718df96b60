/*
 * Contract every worksheet function here meets: a term giving its name and argument count,
 * localized help text, and separate numeric and symbolic evaluation entry points.
 */
using System;


namespace MathcadFileAccess
{
    public interface IFunction
    {
        SMath.Manager.Term Info { get;}
        SMath.Manager.TermInfo GetTermInfo(string lang);
        bool NumericEvaluation(SMath.Manager.Term value, SMath.Math.Numeric.TNumber[] args, ref SMath.Math.Numeric.TNumber result);
        bool ExpressionEvaluation(SMath.Manager.Term root, SMath.Manager.Term[][] args, ref SMath.Math.Store context, ref SMath.Manager.Term[] result);
    }
}
