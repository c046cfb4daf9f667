// Stand-in for SkiaSharp.Extended.Svg's SKSvg: the parsing is handed on to the served Svg.Skia package.
using System.IO;

namespace SkiaSharp.Extended.Svg
{
    public class SKSvg
    {
        public SKPicture Picture { get; private set; }

        public SKPicture Load(Stream stream)
        {
            Picture = new global::Svg.Skia.SKSvg().Load(stream);
            return Picture;
        }
    }
}
