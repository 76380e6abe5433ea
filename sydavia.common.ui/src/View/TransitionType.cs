/*
 * Names of page transition effects, plain or combined with a fade, plus None.
 */
namespace sydavia.common.ui.View
{
    public enum TransitionType
    {
        Fade,
        FadeInOut,
        Slide,
        SlideAndFade,
        Grow,
        GrowAndFade,
        Flip,
        FlipAndFade,
        Spin,
        SpinAndFade,
        None
    }
}
