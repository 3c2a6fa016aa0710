// Stand-in for the Innovatrics IDKit fingerprint SDK, which no registry serves.
// IDKit.GetInstance() is the SDK's licence check: with no SDK licence here it always refuses.
// IDKitTemplate is a plain stand-in for the SDK's template extraction: it derives a template
// from the images (size and a 16x16 grey-level grid of each), not an SDK-compatible minutiae
// template.
using System;
using System.Drawing;
using System.IO;

namespace Innovatrics.IEngine
{
    public class IDKit
    {
        public static IDKit GetInstance()
        {
            throw new InvalidOperationException("IDKit: no licence for the fingerprint SDK on this machine");
        }
    }
}

namespace IDKitFP
{
    public class IDKitTemplate
    {
        private const int Grid = 16;

        public IDKitTemplate(Bitmap[] images)
        {
            using (var ms = new MemoryStream())
            using (var w = new BinaryWriter(ms))
            {
                foreach (Bitmap img in images)
                {
                    if (img == null) continue;
                    w.Write((short)img.Width);
                    w.Write((short)img.Height);
                    for (int gy = 0; gy < Grid; gy++)
                        for (int gx = 0; gx < Grid; gx++)
                        {
                            Color c = img.GetPixel(gx * img.Width / Grid, gy * img.Height / Grid);
                            w.Write((byte)((c.R + c.G + c.B) / 3));
                        }
                }
                w.Flush();
                IDKitFPTemplate = ms.ToArray();
            }
        }

        public byte[] IDKitFPTemplate { get; private set; }
    }
}
