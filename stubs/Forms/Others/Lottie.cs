// Stand-in for Lottie.Forms: an animation view that holds its animation's name (nothing is played).
using Xamarin.Forms;

namespace Lottie.Forms
{
    public enum RepeatMode { Infinite, Reverse }

    public class AnimationView : View
    {
        public static readonly BindableProperty AnimationProperty = BindableProperty.Create(nameof(Animation), typeof(string), typeof(AnimationView));
        public static readonly BindableProperty AutoPlayProperty = BindableProperty.Create(nameof(AutoPlay), typeof(bool), typeof(AnimationView), true);
        public static readonly BindableProperty RepeatModeProperty = BindableProperty.Create(nameof(RepeatMode), typeof(RepeatMode), typeof(AnimationView));
        public string Animation { get => (string)GetValue(AnimationProperty); set => SetValue(AnimationProperty, value); }
        public bool AutoPlay { get => (bool)GetValue(AutoPlayProperty); set => SetValue(AutoPlayProperty, value); }
        public RepeatMode RepeatMode { get => (RepeatMode)GetValue(RepeatModeProperty); set => SetValue(RepeatModeProperty, value); }
    }
}
