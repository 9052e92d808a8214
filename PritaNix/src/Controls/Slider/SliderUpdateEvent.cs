namespace PritaNix.Controls.Slider
{
    /// <summary>
    /// Raised by SmoothSlider when the user starts or stops dragging: while blocked, the position
    /// is not to be updated from outside.
    /// </summary>
    public delegate void SliderUpdateEvent(object sender, bool isBlocked);
}
