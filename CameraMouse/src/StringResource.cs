namespace CameraMouse
{
    /// <summary>
    /// The product's name and version, as written into and checked in the settings file.
    /// </summary>
    public static class StringResource
    {
        public const string ProductName = "Camera Mouse";
        public const string ProductVersion = "1.0";
    }
}
