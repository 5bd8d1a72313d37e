namespace Display_Gif_to_Twitch
{
    /// <summary>
    /// Keys in config.json must match these names; filter takes 1 to 4. The three server keys may
    /// be left out: they default to Twitch's chat server and Tenor's hosts.
    /// </summary>
    class Configuration
{
    public string channelName { get; set; }
    public string APIKey {  get; set; }
    public int filter {  get; set; }
    public bool random { get; set; }
    public string chatServer { get; set; } = "irc.chat.twitch.tv";
    public string tenorServer { get; set; } = "https://tenor.googleapis.com";
    public string mediaServer { get; set; } = "https://media.tenor.com";
}
}
