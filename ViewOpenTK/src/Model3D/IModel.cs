/*
 * Defines the drawing and display mode enums and the disposable contract every scene model meets:
 * visibility, frame position, color, bounding box and name, plus Init, Render and Clean calls.
 */
using System;
using System.Drawing;
using FramePoint;
using MathLib;

namespace ViewOpenTK.Model3D
{
    /// <summary>
    /// In TriangleSetModel the picking modes replace lit shading with id-coded colors.
    /// </summary>
    public enum DrawingMode
    {
        Normal,
        PickingTriangles,
        PickingVertices,
        PickingPoints
    }

    public enum PointDisplayMode
    {
        Point,
        Line,
        PointLine
    }

    public enum PolygonDisplayMode
    {
        Solid,
        Wireframe,
        Point,
        SolidWireframe
    }

    /// <summary>
    /// Модель сцены
    /// </summary>
    public interface IModel : IDisposable
    {
        bool Visible { get; set; }

        Frame Position { get; set; }

        Color Color { get; set; }

        BoundingBox BoundingBox { get; set; }

        string Name { get; set; }

        void Init();

        void Render();

        void Clean();
    }
}
