/*
 * Drives the scene offscreen from mouse calls made by code, leaving drawing and camera handling to
 * OffscreenSceneWindowBase. The scene controller supplies the models, gates interaction through
 * IsInteraction, and names the picking mode and pickable model. A left release in triangle or
 * vertex picking raises OnMouseUpId with the id that was hit.
 */
using System;

using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

using System.Drawing;
using System.Windows.Forms;
using ViewOpenTK.Model3D;
using System.Collections.Generic;

namespace ViewOpenTK
{
    public class ViewControlOffscreen : OffscreenSceneWindowBase
    {
        protected ISceneController _SceneController = null;

        public ViewControlOffscreen(ISceneController scene)
        {
            _SceneController = scene;
        }

        /// <summary>
        /// The models handed to the base class, in the controller's order.
        /// </summary>
        protected override List<IModel> RenderableObjects
        {
            get
            {
                return _SceneController.GetModelsOrderedByColor();
            }
        }

        public event Action<uint> OnMouseUpId;

        private void RiseOnMouseUpId(uint id)
        {
            if (OnMouseUpId != null)
            {
                OnMouseUpId(id);
            }
        }

        public Bitmap Paint()
        {
            return RenderToBitmap();
        }

        public void MouseWheel(int delta)
        {
            if (_SceneController.IsInteraction)
            {
                MouseWheelTurn(delta);
            }
        }

        public void MouseDown(int x, int y, MouseButtons mouseButton)
        {
            // Uses the same button mapping as ViewControl.OnMouseDown; no button or any other
            // combination calls MouseButtonUp.
            if (mouseButton == (MouseButtons.Left | MouseButtons.Right) ||
                mouseButton == MouseButtons.Middle)
            {
                MouseButtonDownZooming(x, y);
            }
            else if (mouseButton == MouseButtons.Left)
            {
                MouseButtonDownRotating(x, y);
            }
            else if (mouseButton == MouseButtons.Right)
            {
                MouseButtonDownPanning(x, y);
            }
            else
            {
                MouseButtonUp();
            }
        }

        public void MouseMove(int x, int y)
        {
            if (_SceneController.IsInteraction)
            {
                MouseButtonMove(x, y);
            }
        }

        public void MouseUp(int x, int y, MouseButtons mouseButton)
        {
            MouseButtonUp();

            int tempX = x;
            int tempY = y;

            // Picking runs on a left release only when a picking mode other than Normal and a
            // pickable model are both set.
            if (mouseButton == MouseButtons.Left && _SceneController.PickingType != DrawingMode.Normal && _SceneController.CurrentPickableObject != null)
            {
                TriangleSetModel model = _SceneController.CurrentPickableObject;

                // The model is made visible for the pick, and its previous visibility is restored
                // afterwards.
                var restore = model.Visible;
                model.Visible = true;

                UInt32 id = UInt32.MaxValue;

                if (_SceneController.PickingType == DrawingMode.PickingTriangles ||
                    _SceneController.PickingType == DrawingMode.PickingVertices)
                {
                    id = PickIdOf(model, _SceneController.PickingType, tempX, tempY);

                    // uint.MaxValue counts as no hit and raises no event.
                    if (id != UInt32.MaxValue)
                    {
                        RiseOnMouseUpId(id);
                    }
                }
                else if (_SceneController.PickingType == DrawingMode.PickingPoints)
                {
                    id = PickIdOf(model, DrawingMode.PickingTriangles, tempX, tempY);
                }

                model.Visible = restore;
            }
        }
    }
}
