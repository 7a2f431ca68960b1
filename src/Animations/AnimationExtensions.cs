using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace QuareFen.Wpf.Controls.Animations
{
    public static class AnimationExtensions
    {
        /// <summary>
        /// Starts a builder: Animate an element, describe its moves, then PlayIfPossible.
        /// </summary>
        public static AnimationBuilder Create()
        {
            return new AnimationBuilder();
        }
    }

    /// <summary>
    /// Builds key-frame moves of an element's translate render transform.
    /// </summary>
    public class AnimationBuilder
    {
        private readonly List<KeyValuePair<DependencyProperty, double[]>> moves = new List<KeyValuePair<DependencyProperty, double[]>>();
        private UIElement target;
        private IEasingFunction easing;
        private bool skipAnimation;
        private Action onComplete;

        public AnimationBuilder Animate(UIElement element)
        {
            this.target = element;
            return this;
        }

        /// <summary>
        /// Gives the target a translate render transform unless it has one already.
        /// </summary>
        public AnimationBuilder EnsureDefaultTransforms()
        {
            if (!(this.target.RenderTransform is TranslateTransform))
            {
                this.target.RenderTransform = new TranslateTransform();
            }

            return this;
        }

        /// <summary>
        /// Pairs of seconds and value: { 0, 20, 0.5, 0 } starts 20 to the right and slides back to
        /// rest in half a second.
        /// </summary>
        public AnimationBuilder MoveX(double[] timesAndValues)
        {
            this.moves.Add(new KeyValuePair<DependencyProperty, double[]>(TranslateTransform.XProperty, timesAndValues));
            return this;
        }

        public AnimationBuilder MoveY(double[] timesAndValues)
        {
            this.moves.Add(new KeyValuePair<DependencyProperty, double[]>(TranslateTransform.YProperty, timesAndValues));
            return this;
        }

        public AnimationBuilder Easings(IEasingFunction easingFunction)
        {
            this.easing = easingFunction;
            return this;
        }

        /// <summary>
        /// Takes away the animation time when the system turns client-area animation off.
        /// </summary>
        public AnimationBuilder AdjustSpeed()
        {
            this.skipAnimation = !SystemParameters.ClientAreaAnimation;
            return this;
        }

        public AnimationBuilder OnComplete(Action action)
        {
            this.onComplete = action;
            return this;
        }

        /// <summary>
        /// Plays when the element is loaded; otherwise, or with no animation time, sets the end
        /// values and runs the completion at once.
        /// </summary>
        public void PlayIfPossible(FrameworkElement element)
        {
            TranslateTransform transform = (TranslateTransform)this.target.RenderTransform;
            if (!element.IsLoaded || this.skipAnimation)
            {
                foreach (var move in this.moves)
                {
                    transform.BeginAnimation(move.Key, null);
                    transform.SetValue(move.Key, move.Value[move.Value.Length - 1]);
                }

                this.onComplete?.Invoke();
                return;
            }

            var storyboard = new Storyboard();
            foreach (var move in this.moves)
            {
                var animation = new DoubleAnimationUsingKeyFrames();
                for (int i = 0; i + 1 < move.Value.Length; i += 2)
                {
                    animation.KeyFrames.Add(new EasingDoubleKeyFrame(move.Value[i + 1], KeyTime.FromTimeSpan(TimeSpan.FromSeconds(move.Value[i])), this.easing));
                }

                // The element is the target, not its transform: a begun storyboard works on a frozen copy of its
                // timelines, which would hold a copy of the transform that nothing draws.
                Storyboard.SetTarget(animation, this.target);
                Storyboard.SetTargetProperty(animation, new PropertyPath("(0).(1)", UIElement.RenderTransformProperty, move.Key));
                storyboard.Children.Add(animation);
            }

            if (this.onComplete != null)
            {
                storyboard.Completed += (sender, e) => this.onComplete();
            }

            storyboard.Begin(element);
        }
    }
}
