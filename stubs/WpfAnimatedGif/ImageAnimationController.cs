// Small stand-in for the WpfAnimatedGif library (not served by the package registry here), written from the project's calls.
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace WpfAnimatedGif
{
    /// <summary>
    /// Drives the frame animation of one Image.
    /// </summary>
    public class ImageAnimationController
    {
        private readonly Image _image;
        private readonly ObjectAnimationUsingKeyFrames _animation;
        private AnimationClock _clock;

        internal ImageAnimationController(Image image, ObjectAnimationUsingKeyFrames animation)
        {
            _image = image;
            _animation = animation;
        }

        /// <summary>
        /// Starts the frames from the first one with the given repeat behaviour. When it ends, the
        /// frame it ended on stays shown.
        /// </summary>
        internal void Play(RepeatBehavior repeatBehavior)
        {
            _animation.RepeatBehavior = repeatBehavior;
            _clock = _animation.CreateClock();
            _image.ApplyAnimationClock(Image.SourceProperty, _clock);
        }

        /// <summary>
        /// Seeks the animation to the frame at index; it keeps playing from there.
        /// </summary>
        public void GotoFrame(int index)
        {
            _clock.Controller.Seek(_animation.KeyFrames[index].KeyTime.TimeSpan, TimeSeekOrigin.BeginTime);
        }
    }
}
