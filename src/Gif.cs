/*
 * Holds one GIF's address and its size in pixels, as taken from a Tenor search.
 */
namespace Display_Gif_to_Twitch
{
    class Gif
    {
        public string url;
        public int height;
        public int width;

        public Gif(string URL, int HEIGHT, int WIDTH)
        {
            url = URL;
            height = HEIGHT;
            width = WIDTH;
        }
    }
}
