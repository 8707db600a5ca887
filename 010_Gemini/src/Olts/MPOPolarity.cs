/*
 * MPO polarity options, from None at 0 through Unknown at 6.
 */
namespace Gemini.Olts
{
    public enum
      MPOPolarity
    {
        None,
        MethodA,
        MethodB,
        MethodC,
        Base8,
        CorningUniversal,
        Unknown
    }
}
