namespace GoogleMobileAds.Api
{
    /// <summary>
    /// Represents areas on the screen where a BannerView can appear.
    /// </summary>
    public enum AdPosition
    {
        /// <summary>
        /// Appears at the top of the screen.
        /// </summary>
        Top,

        /// <summary>
        /// Appears at the bottom of the screen.
        /// </summary>
        Bottom,

        /// <summary>
        /// Appears at the top left of the screen.
        /// </summary>
        TopLeft,

        /// <summary>
        /// Appears at the top right of the screen.
        /// </summary>
        TopRight,

        /// <summary>
        /// Appears at the bottom left of the screen
        /// </summary>
        BottomLeft,

        /// <summary>
        /// Appears at the bottom right of the side
        /// </summary>
        BottomRight
    }

    /// <summary>
    /// The gender of the user.
    /// </summary>
    public enum Gender
    {
        /// <summary>
        /// The gender is unknown.
        /// </summary>
        Unknown,

        /// <summary>
        /// This user is Male.
        /// </summary>
        Male,

        /// <summary>
        /// This user is Female.
        /// </summary>
        Female
    }
}
