namespace Display_Gif_to_Twitch
{
    /// <summary>
    /// Keys in config.json must match these names; filter takes 1 to 4.
    /// </summary>
    class Configuration
{
    public string channelName { get; set; }
    public string APIKey {  get; set; }
    public int filter {  get; set; }
    public bool random { get; set; }
}
}
