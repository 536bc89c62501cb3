// Stand-in for AutoCAD's graphics system (Autodesk.AutoCAD.GraphicsSystem and GraphicsInterface).
// A renderer is not rebuilt: views hold what is added to them and their matrices are real
// (from the view's target, direction, field size and the device size), but a device's snapshot
// is a plain bitmap of its size in its background colour.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.GraphicsInterface
{
    public abstract class Drawable : Runtime.RXObject
    {
    }
}

namespace Autodesk.AutoCAD.GraphicsSystem
{
    using Autodesk.AutoCAD.GraphicsInterface;

    public enum RendererType
    {
        Default = 0,
        FullRender = 1
    }

    public class Manager
    {
        private readonly Document m_document;

        internal Manager(Document document)
        {
            m_document = document;
        }

        // The size of the drawing window in pixels.
        public Size DisplaySize { get; set; } = new Size(1024, 768);

        public Device CreateAutoCADOffScreenDevice()
        {
            return new Device();
        }

        public Model CreateAutoCADModel()
        {
            return new Model();
        }

        // Sets the view to the one that the viewport of the given number shows; the view keeps its
        // settings where the drawing has no such viewport.
        public bool SetViewFromViewport(View view, int viewportNumber)
        {
            var port = m_document.Database.Objects.OfType<Viewport>().FirstOrDefault(vp => vp.Number == viewportNumber);
            if (port == null)
                return false;

            var direction = port.ViewDirection.GetNormal();
            var up = Math.Abs(direction.Z) > 0.999999 ? Vector3d.YAxis : (Vector3d.ZAxis - direction.Z * direction).GetNormal();
            var right = up.CrossProduct(direction);
            view.Target = port.ViewTarget + port.ViewCenter.X * right + port.ViewCenter.Y * up;
            view.Position = view.Target + port.ViewDirection;
            view.UpVector = up;
            view.FieldHeight = port.ViewHeight;
            view.FieldWidth = port.Width > 0 && port.Height > 0
                ? port.ViewHeight * port.Width / port.Height
                : port.ViewHeight * DisplaySize.Width / DisplaySize.Height;
            view.DeviceSize = DisplaySize;
            return true;
        }
    }

    public class Model : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class Device : IDisposable
    {
        private readonly List<View> m_views = new List<View>();
        private Size m_size;

        public Color BackgroundColor { get; set; } = Color.Black;

        public RendererType DeviceRenderType { get; set; }

        public void OnSize(Size size)
        {
            m_size = size;
            foreach (var view in m_views)
                view.DeviceSize = size;
        }

        public bool Add(View view)
        {
            view.DeviceSize = m_size;
            m_views.Add(view);
            return true;
        }

        public bool Erase(View view)
        {
            return m_views.Remove(view);
        }

        public void EraseAll()
        {
            m_views.Clear();
        }

        // Nothing is drawn: the views' matrices follow their settings at once.
        public void Update()
        {
        }

        public Bitmap GetSnapshot(Rectangle rectangle)
        {
            var bitmap = new Bitmap(rectangle.Width, rectangle.Height);
            using (var g = Graphics.FromImage(bitmap))
                g.Clear(BackgroundColor);
            return bitmap;
        }

        public void Dispose()
        {
            m_views.Clear();
        }
    }

    public class View : IDisposable
    {
        private readonly List<Drawable> m_drawables = new List<Drawable>();

        public Point3d Target { get; set; }

        public Point3d Position { get; set; } = new Point3d(0, 0, 1);

        public Vector3d UpVector { get; set; } = Vector3d.YAxis;

        public double FieldWidth { get; set; } = 1;

        public double FieldHeight { get; set; } = 1;

        // The rectangle of the device, in pixels, that the view fills; empty: the whole device.
        public Rectangle Viewport { get; set; }

        public ObjectId VisualStyleId { get; set; }

        internal Size DeviceSize { get; set; }

        // World to device: onto the view plane, scaled to fit the field into the view's rectangle,
        // the device's y axis pointing down.
        public Matrix3d WorldToDeviceMatrix
        {
            get
            {
                var rectangle = Viewport.IsEmpty ? new Rectangle(Point.Empty, DeviceSize) : Viewport;
                var direction = (Target - Position).GetNormal();
                var right = direction.CrossProduct(UpVector).GetNormal();
                var up = right.CrossProduct(direction);
                var scale = Math.Min(rectangle.Width / FieldWidth, rectangle.Height / FieldHeight);
                if (scale <= 0 || double.IsInfinity(scale) || double.IsNaN(scale))
                    scale = 1;
                var target = Target - Point3d.Origin;
                var centerX = rectangle.X + rectangle.Width / 2.0;
                var centerY = rectangle.Y + rectangle.Height / 2.0;
                return new Matrix3d(new[]
                {
                    scale * right.X, scale * right.Y, scale * right.Z, centerX - scale * right.DotProduct(target),
                    -scale * up.X, -scale * up.Y, -scale * up.Z, centerY + scale * up.DotProduct(target),
                    -scale * direction.X, -scale * direction.Y, -scale * direction.Z, scale * direction.DotProduct(target),
                    0, 0, 0, 1
                });
            }
        }

        /// <summary>
        /// This stub ignores the model argument and only lists the drawable in the view. AutoCAD
        /// adds the drawable to the given model for drawing.
        /// </summary>
        public bool Add(Drawable drawable, Model model)
        {
            m_drawables.Add(drawable);
            return true;
        }

        public void EraseAll()
        {
            m_drawables.Clear();
        }

        public void Dispose()
        {
            m_drawables.Clear();
        }
    }
}
