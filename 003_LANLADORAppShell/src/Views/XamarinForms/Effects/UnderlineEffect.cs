using Xamarin.Forms;

namespace LANLADOR.AppShell.Views.XamarinForms.Effects
{
    public class UnderlineEffect : RoutingEffect
    {
        public const string EffectNamespace = "LANLADOR.AppShell.Views.XamarinForms.Effects";

        /// <summary>
        /// The name passed on has to match the name the platform effect was exported under, for
        /// example "LANLADOR.AppShell.Views.XamarinForms.Effects.UnderlineEffect", or the effect is
        /// not applied.
        /// </summary>
        public UnderlineEffect() : base( $"{EffectNamespace}.{nameof(UnderlineEffect)}" )
        {
        }
    }
}
