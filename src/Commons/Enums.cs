namespace Messenger.Commons
{
    /// <summary>
    /// Where a window sits relative to its parent window. Same takes the parent's position; the
    /// names are stored in the registry (WindowSettings LastDockLocation).
    /// </summary>
    public enum WindowSettingsDockLocation
    {
        None,
        Same,
        Left,
        Right,
        Top,
        Bottom,
        LeftBottom,
        RightBottom
    }

    /// <summary>
    /// Image file formats. The names double as file extensions and as BitmapEncoderFactory types.
    /// </summary>
    public enum ImageFormat
    {
        PNG,
        JPG,
        GIF,
        BMP
    }

    /// <summary>
    /// The language index stored in Setting.SelectLanguage: 0 Korean, 1 English, 2 Chinese.
    /// </summary>
    public enum MultiLanguage
    {
        KO = 0,
        EN = 1,
        CN = 2
    }
}
