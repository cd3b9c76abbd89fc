/*
 * Renders WPF elements into bitmaps, whole or as a rectangular region and optionally scaled, and
 * delivers the result to an Image control, a JPEG file, a JPEG byte array or another window. Each
 * capture builds a VisualBrush over the element, paints it into a DrawingVisual, renders that into
 * a 96-DPI Pbgra32 RenderTargetBitmap, and where bytes are needed encodes the bitmap with
 * JpegBitmapEncoder. JPEG bytes reach another process by WM_COPYDATA on a worker thread, through
 * the static title and screenshot fields guarded by sendLock. SendFinish is cleared by the capture
 * methods other than saveImageForPortal and set again when a send finishes. Incoming WM_COPYDATA
 * payloads are unpacked by ConvertMsgToString into the file path that saveImageForPortal writes
 * to.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Threading;

//截图模块
namespace ControlSnapshot
{
    /// <summary>
    /// All state is static and the capture methods are UIElement extensions, so every caller in the
    /// process shares count, SendFinish and the pending title and screenshot.
    /// </summary>
    public static class Screenshot
    {
        /// <summary>
        /// Message id of WM_COPYDATA: lParam points to a COPYDATASTRUCT that describes a block of
        /// bytes for the receiving window to read.
        /// </summary>
        private const int WM_COPYDATA = 0x004A;
        /// <summary>
        /// SendMessageW blocks until the target window has handled the message, so buffers pinned
        /// for the call stay valid while the receiver reads them.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessageW")]
        private static extern int SendMessageW(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// With a null class name, FindWindow matches a top-level window by its exact caption and
        /// returns IntPtr.Zero when none matches.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "FindWindow", SetLastError = true)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// Caption suffix for the next send; the worker thread writes it inside sendLock just
        /// before calling the parameterless sendmessageToPortal.
        /// </summary>
        private static string title;
        /// <summary>
        /// JPEG bytes for the next send, written under the same lock as title so both fields
        /// describe the same request.
        /// </summary>
        private static byte[] screenshot;

        /// <summary>
        /// 原始的方案 内存极大
        /// </summary>
        public static void GetUserControlImage1(UIElement source, double x, double y, double Width, double Height, ref System.Windows.Controls.Image ctlImage)
        {
            // The absolute Viewbox selects the region in element coordinates, and the relative
            // (0,0,1,1) Viewport stretches it over the painted rectangle, which is Width x Height
            // in size, so one element unit becomes one pixel at 96 DPI. Example: x=100, y=50,
            // Width=200, Height=100 gives a 200x100 bitmap of the element area from (100,50) to
            // (300,150). The (int) casts truncate, so a Width of 200.9 yields 200 pixels.
            SendFinish = false;
            RenderTargetBitmap rtb = new RenderTargetBitmap((int)Width, (int)Height, 96, 96, PixelFormats.Pbgra32);
            VisualBrush sourceBrush = new VisualBrush(source);
            sourceBrush.ViewboxUnits = BrushMappingMode.Absolute;
            sourceBrush.Viewbox = new Rect(x, y, Width, Height);
            //设置绘制整个笔刷需要的区域大小
            sourceBrush.ViewportUnits = BrushMappingMode.RelativeToBoundingBox;
            sourceBrush.Viewport = new Rect(0, 0, 1, 1);
            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext dc = drawingVisual.RenderOpen())
            {
                dc.DrawRectangle(sourceBrush, null, new Rect(new System.Windows.Point(0, 0),
                new System.Windows.Point(Width, Height)));
            }
            rtb.Render(drawingVisual);
            // The RenderTargetBitmap itself becomes the Image source, so the caller's control
            // shows the capture directly.
            ctlImage.Source = rtb;

            JpegBitmapEncoder jpegEncoder = new JpegBitmapEncoder();
            jpegEncoder.QualityLevel = 100;
            jpegEncoder.Frames.Add(BitmapFrame.Create(rtb));
            rtb = null;
            // Forces a generation-0 collection after the local reference is dropped; the bitmap is
            // still reachable through the encoder's frame until the encoder is saved.
            GC.Collect(0, GCCollectionMode.Forced);
            using (MemoryStream stream = new MemoryStream())
            {
                jpegEncoder.Save(stream);
                byte[] buffer = stream.ToArray();
            }
        }

        public static void GetUserControlImage(this UIElement source, double x, double y, double Width, double Height, ref System.Windows.Controls.Image ctlImage)
        {
            // Same region mapping as GetUserControlImage1, but the bitmap only goes to the Image
            // control and nothing is encoded.
            SendFinish = false;
            RenderTargetBitmap rtb = new RenderTargetBitmap((int)Width, (int)Height, 96, 96, PixelFormats.Pbgra32);
            VisualBrush sourceBrush = new VisualBrush(source);

            sourceBrush.ViewboxUnits = BrushMappingMode.Absolute;
            sourceBrush.Viewbox = new Rect(x, y, Width, Height);
            //设置绘制整个笔刷需要的区域大小
            sourceBrush.ViewportUnits = BrushMappingMode.RelativeToBoundingBox;
            sourceBrush.Viewport = new Rect(0, 0, 1, 1);
            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext dc = drawingVisual.RenderOpen())
            {
                dc.DrawRectangle(sourceBrush, null, new Rect(new System.Windows.Point(0, 0),
                new System.Windows.Point(Width, Height)));
            }
            rtb.Render(drawingVisual);
            ctlImage.Source = rtb;

            rtb = null;
            GC.Collect(0, GCCollectionMode.Forced);

        }
        public static void GetUserControlImage(this UIElement source, ref System.Windows.Controls.Image ctlImage)
        {
            // Whole-element capture sized to RenderSize (the factor 1 leaves it unchanged); with
            // the brush's default viewbox and stretch, the element's bounds are stretched over
            // that rectangle. An element that has not been laid out yet has a RenderSize of 0 x 0.
            SendFinish = false;
            double actualHeight, actualWidth;
            double height, width;
            actualHeight = source.RenderSize.Height;
            actualWidth = source.RenderSize.Width;
            height = actualHeight * 1;
            width = actualWidth * 1;
            RenderTargetBitmap rtb = new RenderTargetBitmap((int)width, (int)height, 96, 96, PixelFormats.Pbgra32);
            VisualBrush sourceBrush = new VisualBrush(source);
            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext dc = drawingVisual.RenderOpen())
            {
                dc.DrawRectangle(sourceBrush, null, new Rect(new System.Windows.Point(0, 0),
                new System.Windows.Point(width, height)));
            }

            sourceBrush = null;
            rtb.Render(drawingVisual);
            drawingVisual = null;

            ctlImage.Source = rtb;

            rtb = null;
            GC.Collect(0, GCCollectionMode.Forced);

        }
        public static void GetUserControlImageToJPG(this UIElement source, string path)
        {
            // Same whole-element capture as the Image overload, encoded as a JPEG at quality 100
            // and written to path.
            SendFinish = false;
            double actualHeight, actualWidth;
            double height, width;
            actualHeight = source.RenderSize.Height;
            actualWidth = source.RenderSize.Width;
            height = actualHeight * 1;
            width = actualWidth * 1;
            RenderTargetBitmap rtb = new RenderTargetBitmap((int)width, (int)height, 96, 96, PixelFormats.Pbgra32);
            VisualBrush sourceBrush = new VisualBrush(source);
            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext dc = drawingVisual.RenderOpen())
            {
                dc.DrawRectangle(sourceBrush, null, new Rect(new System.Windows.Point(0, 0),
                new System.Windows.Point(width, height)));
            }
            rtb.Render(drawingVisual);

            JpegBitmapEncoder jpegEncoder = new JpegBitmapEncoder();
            jpegEncoder.QualityLevel = 100;
            jpegEncoder.Frames.Add(BitmapFrame.Create(rtb));
            rtb = null;
            GC.Collect(0, GCCollectionMode.Forced);
            byte[] buffer;
            using (MemoryStream stream = new MemoryStream())
            {
                jpegEncoder.Save(stream);
                buffer = stream.ToArray();
                // FileMode.Create creates the file or truncates an existing one; writer.Close also
                // closes fs.
                FileStream fs = new FileStream(path, FileMode.Create, FileAccess.ReadWrite);
                BinaryWriter writer = new BinaryWriter(fs);
                writer.Write(buffer);
                writer.Close();
            }
        }
        public static void GetUserControlImageToJPG(this UIElement source, double x, double y, double Width, double Height, string path)
        {
            // Region capture with the same Viewbox mapping as GetUserControlImage1, encoded at
            // quality 100 and written to path.
            SendFinish = false;
            RenderTargetBitmap rtb = new RenderTargetBitmap((int)Width, (int)Height, 96, 96, PixelFormats.Pbgra32);
            VisualBrush sourceBrush = new VisualBrush(source);

            sourceBrush.ViewboxUnits = BrushMappingMode.Absolute;
            sourceBrush.Viewbox = new Rect(x, y, Width, Height);
            //设置绘制整个笔刷需要的区域大小
            sourceBrush.ViewportUnits = BrushMappingMode.RelativeToBoundingBox;
            sourceBrush.Viewport = new Rect(0, 0, 1, 1);
            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext dc = drawingVisual.RenderOpen())
            {
                dc.DrawRectangle(sourceBrush, null, new Rect(new System.Windows.Point(0, 0),
                new System.Windows.Point(Width, Height)));
            }
            rtb.Render(drawingVisual);

            JpegBitmapEncoder jpegEncoder = new JpegBitmapEncoder();
            jpegEncoder.QualityLevel = 100;
            jpegEncoder.Frames.Add(BitmapFrame.Create(rtb));
            rtb = null;
            GC.Collect(0, GCCollectionMode.Forced);
            byte[] buffer;
            using (MemoryStream stream = new MemoryStream())
            {
                jpegEncoder.Save(stream);
                buffer = stream.ToArray();
                FileStream fs = new FileStream(path, FileMode.Create, FileAccess.ReadWrite);
                BinaryWriter writer = new BinaryWriter(fs);
                writer.Write(buffer);
                writer.Close();
            }
        }

        public static byte[] GetJpgImage(this UIElement source, double scale, int quality)
        {
            // Renders only one call in four and returns null for the others. Trace from the
            // initial count of 4: call 1 makes it 5, resets it to 0 and renders; calls 2 to 4 make
            // it 1, 2 and 3 and return null; call 5 makes it 4 and renders again.
            count++;
            byte[] buffer = null;
            if (count < 4)
            {
                return buffer;
            }
            count = 0;
            SendFinish = false;
            
            double actualHeight, actualWidth;
            double height, width;
            actualHeight = source.RenderSize.Height;
            actualWidth = source.RenderSize.Width;
            // Output size is the render size times scale, clamped to the primary screen size in
            // device-independent units. Example: a 1600x900 element at scale 0.5 gives 800x450; at
            // scale 2 on a 1920x1080 screen, 3200x1800 is clamped to 1920x1080.
            height = actualHeight * scale;
            width = actualWidth * scale;

            if (SystemParameters.PrimaryScreenWidth < width)
            {
                 width = SystemParameters.PrimaryScreenWidth;
            }

            if (SystemParameters.PrimaryScreenHeight < height)
            {
                height = SystemParameters.PrimaryScreenHeight;
            }

            RenderTargetBitmap rtb = new RenderTargetBitmap((int)width, (int)height, 96, 96, PixelFormats.Pbgra32);
            VisualBrush sourceBrush = new VisualBrush(source);

            sourceBrush.ViewboxUnits = BrushMappingMode.Absolute;
            sourceBrush.Viewbox = new Rect(0, 0, actualWidth, actualHeight);
            //设置绘制整个笔刷需要的区域大小
            sourceBrush.ViewportUnits = BrushMappingMode.RelativeToBoundingBox;
            sourceBrush.Viewport = new Rect(0, 0, 1, 1);
            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext dc = drawingVisual.RenderOpen())
            {
                // The scale transform shrinks or enlarges the actualWidth x actualHeight rectangle
                // to the scaled size; when the size was clamped, the part that falls past the
                // bitmap's edge is cut off rather than squeezed in.
                dc.PushTransform(new System.Windows.Media.ScaleTransform(scale, scale));
                dc.DrawRectangle(sourceBrush, null, new Rect(new System.Windows.Point(0, 0),
                new System.Windows.Point(actualWidth, actualHeight)));

            }
            rtb.Render(drawingVisual);
            JpegBitmapEncoder jpegEncoder = new JpegBitmapEncoder();
            // JpegBitmapEncoder accepts a QualityLevel from 1 to 100, so quality must lie in that
            // range.
            jpegEncoder.QualityLevel = quality;
            jpegEncoder.Frames.Add(BitmapFrame.Create(rtb));
            rtb = null;
            GC.Collect(0, GCCollectionMode.Forced);
            using (MemoryStream stream = new MemoryStream())
            {
                jpegEncoder.Save(stream);
                buffer = stream.ToArray();
            }
            return buffer;
        }

        public static byte[] GetJpgImage(this UIElement source, double scale, int quality, double x, double y, double Width, double Height)
        {
            // Advances the shared count without checking it, so calls here change when the
            // whole-element overload next renders.
            count++;
            SendFinish = false;

            // Pixel size is the region size times scale, e.g. Width=400 at scale 0.5 gives 200
            // pixels; the region is not clamped to the screen.
            RenderTargetBitmap rtb = new RenderTargetBitmap((int)(Width * scale), (int)(Height * scale), 96, 96, PixelFormats.Pbgra32);
            VisualBrush sourceBrush = new VisualBrush(source);

            sourceBrush.ViewboxUnits = BrushMappingMode.Absolute;
            sourceBrush.Viewbox = new Rect(x, y, Width, Height);
            //设置绘制整个笔刷需要的区域大小
            sourceBrush.ViewportUnits = BrushMappingMode.RelativeToBoundingBox;
            sourceBrush.Viewport = new Rect(0, 0, 1, 1);
            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext dc = drawingVisual.RenderOpen())
            {
                dc.PushTransform(new System.Windows.Media.ScaleTransform(scale, scale));
                dc.DrawRectangle(sourceBrush, null, new Rect(new System.Windows.Point(0, 0),
                new System.Windows.Point(Width, Height)));

            }
            rtb.Render(drawingVisual);
            JpegBitmapEncoder jpegEncoder = new JpegBitmapEncoder();
            jpegEncoder.QualityLevel = quality;
            jpegEncoder.Frames.Add(BitmapFrame.Create(rtb));

            rtb = null;
            GC.Collect(0, GCCollectionMode.Forced);
            byte[] buffer;
            using (MemoryStream stream = new MemoryStream())
            {

                jpegEncoder.Save(stream);
                buffer = stream.ToArray();
            }
            return buffer;
        }
        public static  void sendmessageToPortal(this UIElement source,string title, byte[] screenshot,Dispatcher Dispatcher)
        {
            // A throttled GetJpgImage returns null, so passing its result straight in ends here
            // without starting a thread.
            if (screenshot == null)
            {
                return;
            }
            // Each call starts its own thread; the lock keeps one thread from overwriting title
            // and screenshot while another is sending, but it does not fix the order in which
            // waiting threads send.
            beginInvokeThread = new Thread(() =>
            {
                lock (sendLock)
                {
                    Screenshot.title = title;
                    Screenshot.screenshot = screenshot;
                    sendmessageToPortal();
                }
            });
            beginInvokeThread.Start();
        }
        private delegate void beginInvokeDelegate();
        static Thread beginInvokeThread;
        static readonly object sendLock = new object();
      public static  void sendmessageToPortal()
        {
            // The target window's caption must equal the fixed prefix followed by title; when none
            // is found, the method returns before SendFinish is set back to true.
            IntPtr intPtr = FindWindow(null, "WPFRE" + title);
            if (intPtr == IntPtr.Zero)
            {
                return;
            }

            // The COPYDATASTRUCT layout must match the pointer size of this process, so the branch
            // picks the 8-byte or the 4-byte dwData form.
            if (IsX64System())
            {
                GCHandle gDataBytesHandle = new GCHandle();
                try
                {
                    // Structure for the WM_COPYDATA message 
                    COPYDATASTRUCT_X64 sd =
                        new COPYDATASTRUCT_X64();
                    // used to identify what the message is 
                    sd.dwData = (long)0;
                    // length of the data being sent 
                    sd.cbData = screenshot.Length;
                    // pointer to data to be sent 
                    gDataBytesHandle = GCHandle.Alloc(screenshot, GCHandleType.Pinned);
                    // The screenshot array is pinned so its address cannot move during
                    // SendMessageW. lpData must be set before sd is pinned, because GCHandle.Alloc
                    // boxes a copy of the struct and later changes to sd would not reach it.
                    sd.lpData =
                        gDataBytesHandle.AddrOfPinnedObject();
                    // Allocate memory for the data and copy 
                    GCHandle gcsd = GCHandle.Alloc(sd, GCHandleType.Pinned);
                    try
                    {
                        // Send the message 
                        SendMessageW(intPtr, WM_COPYDATA, IntPtr.Zero, gcsd.AddrOfPinnedObject());
                    }
                    finally
                    {
                        // Frees the struct's handle even if SendMessageW throws.
                        gcsd.Free();
                    }
                }
                finally
                {
                    // The handle stays default when pinning the array failed, so IsAllocated keeps
                    // Free from running on a handle that was never allocated.
                    if (gDataBytesHandle.IsAllocated)
                        gDataBytesHandle.Free();
                }
            }
            else
            {
               
                GCHandle gDataBytesHandle = new GCHandle();
                try
                {
                    // Structure for the WM_COPYDATA message 
                    COPYDATASTRUCT_WIN32 sd =
                        new COPYDATASTRUCT_WIN32();
                    // used to identify what the message is
                    sd.dwData = 0;
                    // length of the data being sent
                    sd.cbData = screenshot.Length;
                    // pointer to data to be sent 
                    gDataBytesHandle = GCHandle.Alloc(screenshot, GCHandleType.Pinned);
                    // Same pin-then-send order as the 64-bit branch, using the layout with the
                    // 4-byte dwData.
                    sd.lpData = gDataBytesHandle.AddrOfPinnedObject();
                    // Allocate memory for the data and copy 
                    GCHandle gcsd = GCHandle.Alloc(sd, GCHandleType.Pinned);
                    try
                    {
                        // Send the message 
                        SendMessageW(intPtr, WM_COPYDATA, IntPtr.Zero, gcsd.AddrOfPinnedObject());
                    }
                    finally
                    {
                        gcsd.Free();
                    }
                }
                finally
                {
                    if (gDataBytesHandle.IsAllocated)
                        gDataBytesHandle.Free();
                }
            }
            // Reached only when a window was found and the message was sent without an exception.
            SendFinish = true;
        }
        public static void saveImageForPortal(this UIElement source,double scale,int quality,IntPtr lparam)
        {
            // lparam must point to the COPYDATASTRUCT of a WM_COPYDATA message that is still being
            // handled, since the sender's data is only guaranteed valid during that message.
            string path = ConvertMsgToString(lparam);

            double actualHeight, actualWidth;
            double height, width;
            actualHeight = source.RenderSize.Height;
            actualWidth = source.RenderSize.Width;
            // Same scaling and screen clamping as GetJpgImage, but with no one-in-four throttle,
            // and SendFinish is left unchanged.
            height = actualHeight * scale; 
            width = actualWidth * scale;

            if (SystemParameters.PrimaryScreenWidth < width)
            {
                width = SystemParameters.PrimaryScreenWidth;
            }

            if (SystemParameters.PrimaryScreenHeight < height)
            {
                height = SystemParameters.PrimaryScreenHeight;
            }

            RenderTargetBitmap rtb = new RenderTargetBitmap((int)width, (int)height, 96, 96, PixelFormats.Pbgra32);

            RenderOptions.SetBitmapScalingMode(rtb, BitmapScalingMode.LowQuality);
            VisualBrush sourceBrush = new VisualBrush(source);

            sourceBrush.ViewboxUnits = BrushMappingMode.Absolute;
            sourceBrush.Viewbox = new Rect(0, 0, actualWidth, actualHeight);
            //设置绘制整个笔刷需要的区域大小
            sourceBrush.ViewportUnits = BrushMappingMode.RelativeToBoundingBox;
            sourceBrush.Viewport = new Rect(0, 0, 1, 1);
            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext dc = drawingVisual.RenderOpen())
            {
                dc.PushTransform(new System.Windows.Media.ScaleTransform(scale, scale));
                dc.DrawRectangle(sourceBrush, null, new Rect(new System.Windows.Point(0, 0),
                new System.Windows.Point(actualWidth, actualHeight)));

            }
            rtb.Render(drawingVisual);
            JpegBitmapEncoder jpegEncoder = new JpegBitmapEncoder();
            jpegEncoder.QualityLevel = quality;
            jpegEncoder.Frames.Add(BitmapFrame.Create(rtb));
            rtb = null;
            GC.Collect(0, GCCollectionMode.Forced);
            byte[] buffer;
            using (MemoryStream stream = new MemoryStream())
            {

                jpegEncoder.Save(stream);
                buffer = stream.ToArray();
            }
            // The JPEG is written to the path taken from the message; FileMode.Create replaces any
            // existing file.
            FileStream fs = new FileStream(path, FileMode.Create, FileAccess.ReadWrite);
            BinaryWriter writer = new BinaryWriter(fs);
            writer.Write(buffer);
            writer.Close();

        }
        /// <summary>
        /// 32-bit layout: dwData and cbData are 4 bytes each, followed by a 4-byte pointer, 12
        /// bytes in all.
        /// </summary>
        public struct COPYDATASTRUCT_WIN32
        {
            public int dwData;
            public int cbData;
            public IntPtr lpData;
        }

        /// <summary>
        /// 64-bit layout: dwData is 8 bytes, and sequential layout pads after cbData, so lpData
        /// sits at offset 16 and the struct takes 24 bytes.
        /// </summary>
        public struct COPYDATASTRUCT_X64
        {
            public long dwData;
            public int cbData;
            public IntPtr lpData;
        }

        /// <summary>
        /// True when pointers are 8 bytes, that is, in a 64-bit process; a 32-bit process on 64-bit
        /// Windows gets false.
        /// </summary>
        public static bool IsX64System()
        {
            if (IntPtr.Size == 8)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Throws for every assembly and type name it is asked to resolve, so any stream that needs
        /// a type bound through the binder fails with a SerializationException.
        /// </summary>
        private sealed class NoTypeBinder : System.Runtime.Serialization.SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                throw new System.Runtime.Serialization.SerializationException("Type not allowed: " + typeName);
            }
        }
        /// <summary>
        /// Exceptions from the formatter are not caught here and propagate through
        /// ConvertMsgToString to saveImageForPortal.
        /// </summary>
        private static object Deserialize(byte[] buffer)
        {
            using (MemoryStream stream = new MemoryStream(buffer))
            {
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                formatter.Binder = new NoTypeBinder();
                return formatter.Deserialize(stream);
            }
        }
        /// <summary>
        /// Reads the COPYDATASTRUCT in the layout that matches this process, copies cbData bytes
        /// out of the sender's buffer, deserializes them and returns the result's ToString().
        /// </summary>
        public static String ConvertMsgToString(IntPtr LParam)
        {
            string path = "";
            if (!IsX64System())
            {
                COPYDATASTRUCT_WIN32 copyData
                                = (COPYDATASTRUCT_WIN32)Marshal.PtrToStructure(LParam, typeof(COPYDATASTRUCT_WIN32));
                object o = null;
                // A zero length or a null data pointer leaves o null, so the method returns the
                // empty path instead of reading memory.
                if (copyData.cbData > 0 && copyData.lpData != IntPtr.Zero)
                {
                    byte[] bytes = new byte[copyData.cbData];
                    Marshal.Copy(copyData.lpData, bytes, 0, bytes.Length);
                    o = Deserialize(bytes);
                }

                path = o == null ? path : o.ToString();
                return path;
            }
            COPYDATASTRUCT_X64 copyData_X64
                                  = (COPYDATASTRUCT_X64)Marshal.PtrToStructure(LParam, typeof(COPYDATASTRUCT_X64));
            object o_x64 = null;
            if (copyData_X64.cbData > 0 && copyData_X64.lpData != IntPtr.Zero)
            {
                byte[] bytes = new byte[copyData_X64.cbData];
                Marshal.Copy(copyData_X64.lpData, bytes, 0, bytes.Length);
                o_x64 = Deserialize(bytes);
            }
            path = o_x64 == null ? path : o_x64.ToString();
            return path;
        }
        /// <summary>
        /// Starts at 4 so that the first GetJpgImage call renders instead of waiting out three
        /// skipped calls.
        /// </summary>
        static int count = 4;
        /// <summary>
        /// True at start and after each completed send; it stays false from a clearing capture
        /// until the next successful send.
        /// </summary>
        public static bool SendFinish = true;
    }
}
