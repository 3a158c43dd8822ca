/*
 * Fades a control's opacity between two values with an Avalonia keyframe animation and returns a
 * task that finishes when the fade ends. The four fade helpers all call CreateOpacityAnimation:
 * FadeIn and FadeOut use the default linear easing, and the Smooth variants pass a CubicEaseInOut.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Styling;

namespace GameLauncher.Extensions
{
    public static class AvaloniaAnimationExtensions
    {
        public static async Task CreateOpacityAnimation(this Control control, double from, double to, double durationSeconds, Easing? easing = null)
        {
            if (control == null)
            {
                throw new ArgumentNullException(nameof(control));
            }

            // Setting the start value before the animation runs means the control shows it at
            // once, without first showing its old opacity.
            control.Opacity = from;

            var animation = new Animation
            {
                Duration = TimeSpan.FromSeconds(durationSeconds),
                Easing = easing ?? new LinearEasing(),
                FillMode = FillMode.Forward,
                Children =
                {
                    new KeyFrame
                    {
                        // Cue 0.0 is the start and Cue 1.0 the end of the duration, so the fade
                        // runs straight from the start value to the end value, shaped only by the
                        // easing.
                        Cue = new Cue(0.0),
                        Setters =
                        {
                            new Setter(Visual.OpacityProperty, from)
                        }
                    },
                    new KeyFrame
                    {
                        Cue = new Cue(1.0),
                        Setters =
                        {
                            new Setter(Visual.OpacityProperty, to)
                        }
                    }
                }
            };

            await animation.RunAsync(control);
            // Assigning the end value directly keeps it on the control even after the animation no
            // longer holds it.
            control.Opacity = to;
        }
        public static Task FadeIn(this Control control, double durationSeconds = 0.3)
        {
            return control.CreateOpacityAnimation(0, 1, durationSeconds);
        }
        public static Task FadeOut(this Control control, double durationSeconds = 0.3)
        {
            return control.CreateOpacityAnimation(1, 0, durationSeconds);
        }
        public static Task FadeInSmooth(this Control control, double durationSeconds = 0.3)
        {
            return control.CreateOpacityAnimation(0, 1, durationSeconds, new CubicEaseInOut());
        }
        public static Task FadeOutSmooth(this Control control, double durationSeconds = 0.3)
        {
            return control.CreateOpacityAnimation(1, 0, durationSeconds, new CubicEaseInOut());
        }
    }
}
