/*
 * Lets any view take a platform rounded-corners effect through an attached CornerRadius property.
 * The change handler adds the effect resolved by id when the radius becomes positive, and removes
 * it when the radius returns to 0. The routing constructor and the handler use the same id string.
 */
using System.Linq;
using Xamarin.Forms;

namespace Shared.CustomRenderers.Effects
{
    public class RoundedCornersEffect : RoutingEffect
    {
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.CreateAttached(
            "CornerRadius",
            typeof(int),
            typeof(RoundedCornersEffect),
            0,
            BindingMode.OneWay,
            null,
            OnCornerRadiusChanged);

        public RoundedCornersEffect() : base("Welrazo.RoundedCornersEffect")
        {

        }

        public static int GetCornerRadius(BindableObject view)
        {
            return (int)view.GetValue(CornerRadiusProperty);
        }

        public static void SetCornerRadius(BindableObject view, int value)
        {
            view.SetValue(CornerRadiusProperty, value);
        }

        private static void OnCornerRadiusChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = bindable as View;
            if (view == null)
            {
                return;
            }

            var cornerRadius = (int)newValue;
            // Matches either a routing instance of this class or an already resolved effect with
            // the same id, so changing one positive radius to another never adds a second effect.
            var existingEffect = view.Effects.FirstOrDefault(e => e is RoundedCornersEffect || e.ResolveId == "Welrazo.RoundedCornersEffect");

            if (cornerRadius > 0 && existingEffect == null)
            {
                var effect = Effect.Resolve("Welrazo.RoundedCornersEffect");
                view.Effects.Add(effect);
            }

            // A negative radius matches neither branch and leaves the effect list unchanged.
            if (cornerRadius == 0 && existingEffect != null)
            {
                view.Effects.Remove(existingEffect);
            }
            return;
        }
    }
}
