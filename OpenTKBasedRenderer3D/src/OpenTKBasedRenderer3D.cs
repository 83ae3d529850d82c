/*
 * Defines the messages posted to a rendering engine's queue, an offscreen renderer that keeps 3D
 * models in a dictionary keyed by integer ID, rendering contexts that pass calls on to that
 * renderer, and two engines that drain the queue each pass. Control runs from an engine's
 * CheckOtherMessages, through its context, into the renderer interface, and picking results come
 * back as return values and then as engine events. The model renderer's SceneObjects dictionary is
 * the only scene state kept here, and RenderableObjects hands out a fresh list of its values. A
 * context's Renderer3D or Render3D setter must run before any other context call, because it is
 * the only place the renderer fields are assigned.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using System.Drawing;
using System.Drawing.Imaging;

using System.IO.MemoryMappedFiles;

using RenderingEngine;
using ColorTables;

using ViewOpenTK;
using ViewOpenTK.Model3D;

using MathLib;
using VisualizationComponentInterfaces;

namespace OpenTKBasedRenderer3D
{
    // Messages
    public class AddModelMessage : Message
    {
        public int ID;
        public IModel Model;
    }

    /// <summary>
    /// Queued request to drop the model with ID; an unknown ID is ignored by the renderer.
    /// </summary>
    public class RemoveModelMessage : Message
    {
        public int ID;
    }

    public class RemoveAllModelsMessage : Message
    {
    }

    /// <summary>
    /// Queued recolour of the model with ID; the renderer builds an opaque colour from R, G and B.
    /// </summary>
    public class ChangeModelColorMessage : Message
    {
        public int ID;
        public byte R, G, B;
    }

    /// <summary>
    /// Queued pick at window pixel (X, Y) against the model with ID; PickingMode selects point or
    /// triangle picking, and None makes the engine raise no event.
    /// </summary>
    public class PickingMessage : Message
    {
        public ModelPickingModeEnum PickingMode;
        public int ID;
        public int X;
        public int Y;
    }
    /// <summary>
    /// Dim values are voxel counts per axis and Size values the physical extent per axis; both are
    /// passed unchanged to SetVolumeSize.
    /// </summary>
    public class SetVolumeSizeMessage : Message
    {
        public int DimX, DimY, DimZ;
        public float SizeX, SizeY, SizeZ;
    }
    public class SetVolumeDataMessage : Message
    {
        public ushort[] Data;
    }
    public class SetVolumeColorTableMessage : Message
    {
        public ColorTable Table;
    }
    public class SetVolumeThresholdMessage : Message
    {
        public float Threshold;
    }
    public class SetVolumeGainMessage : Message
    {
        public float Gain;
    }

    public class SetVolumeOpacityMessage : Message
    {
        public float Opacity;
    }
    public class SetIsoLevelMessage : Message
    {
        public float IsoLevel;
    }

    public class SetVolumeBoundingBoxColorMessage : Message
    {
        public byte R, G, B;
    }

    public class SetIsoSurfaceColorMessage : Message
    {
        public byte R, G, B;
    }
    /// <summary>
    /// Shared base for slice and gate messages; Dimension chooses the axis the index or position
    /// refers to.
    /// </summary>
    public abstract class SetSliceGateMessage : Message
    {
        public enum DimensionEnum { X, Y, Z };
        public DimensionEnum Dimension;
    }
    public class SetSliceIndexMessage : SetSliceGateMessage
    {
        public int Index;
    }
    public class SetSlicePositionMessage : SetSliceGateMessage
    {
        public float Position;
    }
    /// <summary>
    /// A gate is given as a begin and end index pair along Dimension.
    /// </summary>
    public class SetGateIndexMessage : SetSliceGateMessage
    {
        public int BeginIndex;
        public int EndIndex;
    }

    public class SetGatePositionMessage : SetSliceGateMessage
    {
        public float BeginPosition;
        public float EndPosition;
    }

    /// <summary>
    /// Offscreen renderer that owns the model dictionary and routes the IRenderer3D mouse and
    /// colour calls to the inherited window methods.
    /// </summary>
    public abstract class OpenTKRenderBaseModel3D : OffscreenSceneWindowBase, IRendererModelOTK3D
    {
        public void SetBitmapSize(int width, int height)
        {
            SetWindowSize(width, height);
        }

        #region Simple 3D Objects
        // Model related
        protected Dictionary<int, IModel> SceneObjects = new Dictionary<int, IModel>();

        /// <summary>
        /// Builds a new list on every read, so callers can iterate it while models are added or
        /// removed without affecting the dictionary.
        /// </summary>
        protected override List<IModel> RenderableObjects
        {
            get { return SceneObjects.Values.ToList(); }
        }
        /// <summary>
        /// Init runs before the insert, so a duplicate ID makes Dictionary.Add throw after the
        /// model has already been initialised, and the existing entry stays.
        /// </summary>
        public void AddModel(int id, IModel model)
        {
            model.Init();
            SceneObjects.Add(id, model);
        }
        /// <summary>
        /// An unknown ID returns early, so repeated or stale removals are harmless.
        /// </summary>
        public void RemoveObject(int id)
        {
            if (!SceneObjects.ContainsKey(id))
                return;
            SceneObjects.Remove(id);
        }
        public void RemoveAllObjects()
        {
            SceneObjects.Clear();
        }
        /// <summary>
        /// Color.FromArgb with three arguments gives alpha 255, so a recolour always makes the
        /// model opaque.
        /// </summary>
        public void ChangeObjectColor(int id, byte r, byte g, byte b)
        {
            if (!SceneObjects.ContainsKey(id))
                return;
            SceneObjects[id].Color = Color.FromArgb(r, g, b);
        }
        #endregion

        #region Picking
        /// <summary>
        /// Both outputs start as null and stay null when the ID is unknown, the model is not a
        /// triangle set, or it is hidden; otherwise the inherited PickPoint fills them.
        /// </summary>
        public void PickPoint(int id, int x, int y, out Point3 p, out Vector3 v)
        {
            p = null;
            v = null;

            if (!SceneObjects.ContainsKey(id))
                return;
            // The "as" cast yields null for a model that is not a TriangleSetModel, and such a
            // model is then skipped. Only triangle-set models can be picked.
            var model = SceneObjects[id] as TriangleSetModel;
            if (model == null || !model.Visible)
                return;

            base.PickPoint(model, x, y, out p, out v);
        }

        /// <summary>
        /// Writes -1 when no triangle is hit, the ID is unknown, or the model is hidden or not a
        /// triangle set; callers treat -1 as no hit.
        /// </summary>
        public void PickTriangle(int id, int x, int y, out int tri_id)
        {
            tri_id = -1;

            if (!SceneObjects.ContainsKey(id))
                return;
            var model = SceneObjects[id] as TriangleSetModel;
            if (model == null || !model.Visible)
                return;

            // The inherited picker reports an unsigned index and a success flag; the index is cast
            // to int only when the flag is true, so a miss keeps the -1 set above.
            uint tri_id_2 = default;
            if (base.PickTriangle(model, x, y, out tri_id_2))
            {
                tri_id = (int)tri_id_2;
            }
        }
        #endregion

        #region Mouse Interactions
        /// <summary>
        /// Explicit interface members cannot be called by their simple name, so the unqualified
        /// call inside binds to the inherited method rather than recursing here.
        /// </summary>
        void IRenderer3D.MouseButtonDownRotating(int x, int y)
        {
            MouseButtonDownRotating(x, y);
        }

        void IRenderer3D.MouseButtonDownPanning(int x, int y)
        {
            MouseButtonDownPanning(x, y);
        }

        void IRenderer3D.MouseButtonDownZooming(int x, int y)
        {
            MouseButtonDownZooming(x, y);
        }

        void IRenderer3D.MouseButtonMove(int x, int y)
        {
            MouseButtonMove(x, y);
        }

        void IRenderer3D.MouseButtonUp()
        {
            MouseButtonUp();
        }

        void IRenderer3D.MouseWheelTurn(int delta)
        {
            MouseWheelTurn(delta);
        }

        /// <summary>
        /// Returns the pixel buffer from the inherited RenderColors together with its width and
        /// height.
        /// </summary>
        byte[] IRenderer.RenderColors(out int width, out int height)
        {
            return RenderColors(out width, out height);
        }
        #endregion
    }

    /// <summary>
    /// Context base that turns mouse gestures into renderer calls; a gesture is a Start call, any
    /// number of ContinueMouseAction calls, then FinishMouseAction.
    /// </summary>
    public abstract class RenderingContextBase3D : RenderingContextBase, IRenderingContext3D<ColorData>
    {
        /// <summary>
        /// Null until a subclass setter assigns it, so gesture calls made earlier throw
        /// NullReferenceException.
        /// </summary>
        protected IRenderer3D _renderer3D;

        public void StartRotation(int x, int y)
        {
            _renderer3D.MouseButtonDownRotating(x, y);
        }
        public void StartPanning(int x, int y)
        {
            _renderer3D.MouseButtonDownPanning(x, y);
        }
        public void StartZooming(int x, int y)
        {
            _renderer3D.MouseButtonDownZooming(x, y);
        }
        public void ContinueMouseAction(int x, int y)
        {
            _renderer3D.MouseButtonMove(x, y);
        }

        public void FinishMouseAction()
        {
            _renderer3D.MouseButtonUp();
        }
        public void MouseWheelTurn(int delta)
        {
            _renderer3D.MouseWheelTurn(delta);
        }
    }

    public abstract class RenderingContextBaseModelOTK3D : RenderingContextBase3D, IRenderingContextModelOTK3D
    {
        protected IRendererModelOTK3D _rendererOTK3D;
        /// <summary>
        /// Write-only property that assigns both the general 3D field and the model-specific field
        /// in one step, so the two always refer to the same renderer.
        /// </summary>
        protected IRendererModelOTK3D Renderer3D
        {
            set
            {
                _renderer3D = _rendererOTK3D = value;
            }
        }


        public void AddModel(int id, IModel model)
        {
            _rendererOTK3D.AddModel(id, model);
        }
        public void RemoveObject(int id)
        {
            _rendererOTK3D.RemoveObject(id);
        }
        public void RemoveAllObjects()
        {
            _rendererOTK3D.RemoveAllObjects();
        }
        public void ChangeObjectColor(int id, byte r, byte g, byte b)
        {
            _rendererOTK3D.ChangeObjectColor(id, r, g, b);
        }

        /// <summary>
        /// Packs the renderer's two out values into a tuple; either item may be null on a miss,
        /// which the engine checks before raising PointPickEvent.
        /// </summary>
        public Tuple<Point3, Vector3> PickPoint(int id, int x, int y)
        {
            Point3 p;
            Vector3 v;
            _rendererOTK3D.PickPoint(id, x, y, out p, out v);
            return new Tuple<Point3, Vector3>(p, v);
        }

        public int PickTriangle(int id, int x, int y)
        {
            int tri_id;
            _rendererOTK3D.PickTriangle(id, x, y, out tri_id);
            return tri_id;
        }
    }

    public abstract class RenderingContextBaseDataOTK3D : RenderingContextBase3D, IRenderingContextDataOTK3D
    {
        protected IRenderDataOTK3D _renderOTK3D;
        /// <summary>
        /// Assigns the general 3D field and the volume-specific field together, as the model
        /// context does.
        /// </summary>
        protected IRenderDataOTK3D Render3D
        {
            set
            {
                _renderer3D = _renderOTK3D = value;
            }
        }

        public void SetVolumeSize(int dimX, int dimY, int dimZ, float sizeX, float sizeY, float sizeZ)
        {
            _renderOTK3D.SetVolumeSize(dimX, dimY, dimZ, sizeX, sizeY, sizeZ);
        }

        public void SetVolumeData(ushort[] data)
        {
            _renderOTK3D.SetVolumeData(data);
        }

        public void SetColorTable(ColorTable table)
        {
            _renderOTK3D.SetColorTable(table);
        }

        public void SetThreshold(float threshold)
        {
            _renderOTK3D.SetThreshold(threshold);
        }

        public void SetGain(float gain)
        {
            _renderOTK3D.SetGain(gain);
        }

        public void SetOpacity(float opacity)
        {
            _renderOTK3D.SetOpacity(opacity);
        }
        public void SetIsoLevel(float isoLevel)
        {
            _renderOTK3D.SetIsoLevel(isoLevel);
        }
    }

    /// <summary>
    /// Renderer operations on ID-keyed models; picking results come back through out parameters
    /// rather than return values.
    /// </summary>
    public interface IRendererModelOTK3D : IRenderer3D
    {
        void AddModel(int id, IModel model);
        void RemoveObject(int id);
        void RemoveAllObjects();
        void ChangeObjectColor(int id, byte R, byte G, byte B);

        void PickPoint(int id, int x, int y, out Point3 p, out Vector3 v);

        void PickTriangle(int id, int x, int y, out int tri_id);
    }

    public interface IRenderDataOTK3D : IRenderer3D
    {
        void SetVolumeSize(int dimX, int dimY, int dimZ, float sizeX, float sizeY, float sizeZ);
        void SetVolumeData(ushort[] data);

        void SetColorTable(ColorTable table);

        void SetThreshold(float threshold);
        void SetGain(float gain);
        void SetOpacity(float opacity);
        void SetIsoLevel(float isoLevel);
    }

    /// <summary>
    /// Context view of the model operations, with picking results returned as values for the engine
    /// to read.
    /// </summary>
    public interface IRenderingContextModelOTK3D : IRenderingContext3D<ColorData>
    {
        // Model
        void AddModel(int id, IModel model);
        void RemoveObject(int id);
        void RemoveAllObjects();
        void ChangeObjectColor(int id, byte r, byte g, byte b);

        Tuple<Point3, Vector3> PickPoint(int id, int x, int y);

        int PickTriangle(int id, int x, int y);
    }
    public interface IRenderingContextDataOTK3D : IRenderingContext3D<ColorData>
    {
        void SetVolumeSize(int dimX, int dimY, int dimZ, float sizeX, float sizeY, float sizeZ);
        void SetVolumeData(ushort[] data);

        void SetColorTable(ColorTable table);

        void SetThreshold(float threshold);
        void SetGain(float gain);
        void SetOpacity(float opacity);
        void SetIsoLevel(float isoLevel);
    }

    public enum ModelPickingModeEnum
    {
        None,
        Point,
        Triangle
    };


    /// <summary>
    /// Engine for ID-keyed models that creates its context through the subclass factory and raises
    /// pick events from queued picking messages.
    /// </summary>
    public abstract class RenderingEngineBaseModelOTK3D : RenderingEngine3DBase<ColorData>
    {
        /// <summary>
        /// Raised only when a point pick returns both a point and a vector.
        /// </summary>
        public event Action<Point3, Vector3> PointPickEvent;
        /// <summary>
        /// Raised only when a triangle pick finds a triangle, that is, when the index is not -1.
        /// </summary>
        public event Action<int> TrianglePickEvent;
        private IRenderingContextModelOTK3D _contextOTK3D;

        protected abstract IRenderingContextModelOTK3D CreateOTK3DContext();

        /// <summary>
        /// Keeps the created context in a private field so CheckOtherMessages can reach model
        /// operations that the base context type does not expose.
        /// </summary>
        protected override IRenderingContext3D<ColorData> Create3DContext()
        {
            _contextOTK3D = CreateOTK3DContext();
            return _contextOTK3D;
        }

        /// <summary>
        /// Runs in a fixed order each pass: remove-all, then single removals, then adds, then
        /// recolours, then picking. Models added in the same pass as a clear therefore stay, while
        /// a recolour queued after a clear finds no model and does nothing.
        /// </summary>
        protected override List<Message> CheckOtherMessages()
        {
            IMessageQueue messageQueue = this.messageQueue;
            List<Message> processedMessages = new List<Message>();

            // Only the last remove-all message is read, since one clear has the same effect as
            // several.
            RemoveAllModelsMessage removeAllModelsMessages;
            if (messageQueue.GetLastMessageOfType(out removeAllModelsMessages))
            {
                _contextOTK3D.RemoveAllObjects();
                processedMessages.Add(removeAllModelsMessages);
            }
            // Every queued removal is applied in queue order; IDs that are missing are skipped by
            // the renderer.
            List<RemoveModelMessage> removeModelMessages;
            if (messageQueue.GetAllMessageOfType(out removeModelMessages))
            {
                foreach (var m in removeModelMessages)
                {
                    _contextOTK3D.RemoveObject(m.ID);
                }
                processedMessages.AddRange(removeModelMessages);
            }
            List<AddModelMessage> addModelMessages;
            if (messageQueue.GetAllMessageOfType(out addModelMessages))
            {
                foreach (var m in addModelMessages)
                {
                    _contextOTK3D.AddModel(m.ID, m.Model);
                }
                processedMessages.AddRange(addModelMessages);
            }
            List<ChangeModelColorMessage> changeModelColorMessages;
            if (messageQueue.GetAllMessageOfType(out changeModelColorMessages))
            {
                foreach (var m in changeModelColorMessages)
                {
                    _contextOTK3D.ChangeObjectColor(m.ID, m.R, m.G, m.B);
                }
                processedMessages.AddRange(changeModelColorMessages);
            }

            PickingMessage pickingMessage;
            // Only the last picking message is acted on in a pass, so one pick at most is resolved
            // and at most one event is raised per pass.
            if (messageQueue.GetLastMessageOfType(out pickingMessage))
            {
                // ModelPickingModeEnum.None matches no case, so the message is still marked as
                // handled but nothing is picked.
                switch (pickingMessage.PickingMode)
                {
                    case ModelPickingModeEnum.Point:
                        var p = _contextOTK3D.PickPoint(pickingMessage.ID, pickingMessage.X, pickingMessage.Y);
                        if (p.Item1 != null && p.Item2 != null)
                        {
                            if (PointPickEvent != null)
                                PointPickEvent(p.Item1, p.Item2);
                        }
                        break;
                    case ModelPickingModeEnum.Triangle:
                        {
                            var tri_id = _contextOTK3D.PickTriangle(pickingMessage.ID, pickingMessage.X, pickingMessage.Y);
                            if (tri_id != -1)
                            {
                                if (TrianglePickEvent != null)
                                    TrianglePickEvent(tri_id);
                            }
                            break;
                        }
                }
                // The message is added to the handled list whether or not the pick found anything.
                processedMessages.Add(pickingMessage);
            }

            // The returned list holds exactly the messages acted on in this pass, in the order
            // they were applied.
            return processedMessages;
        }
    }


    /// <summary>
    /// Engine for volume data that applies only the latest queued setting of each kind on every
    /// pass.
    /// </summary>
    public abstract class RenderingEngineBaseDataOTK3D : RenderingEngine3DBase<ColorData>
    {
        private IRenderingContextDataOTK3D _contextOTK3D;

        protected abstract IRenderingContextDataOTK3D CreateOTK3DContext();

        protected override IRenderingContext3D<ColorData> Create3DContext()
        {
            return _contextOTK3D = CreateOTK3DContext();
        }

        /// <summary>
        /// For each message type only the last queued instance is applied; for example, thresholds
        /// of 0.2 and then 0.5 queued in one pass result in a single SetThreshold(0.5).
        /// </summary>
        protected override List<Message> CheckOtherMessages()
        {
            IMessageQueue messageQueue = this.messageQueue;
            List<Message> processedMessages = new List<Message>();
            SetVolumeSizeMessage setVolumeSizeMessage;

            // The volume size is applied before the volume data, so when both arrive in one pass
            // the data is set against the new dimensions.
            if (messageQueue.GetLastMessageOfType(out setVolumeSizeMessage))
            {
                _contextOTK3D.SetVolumeSize(setVolumeSizeMessage.DimX, setVolumeSizeMessage.DimY, setVolumeSizeMessage.DimZ, setVolumeSizeMessage.SizeX, setVolumeSizeMessage.SizeY, setVolumeSizeMessage.SizeZ);
                processedMessages.Add(setVolumeSizeMessage);
            }
            SetVolumeDataMessage setVolumeDataMessage;
            if (messageQueue.GetLastMessageOfType(out setVolumeDataMessage))
            {
                _contextOTK3D.SetVolumeData(setVolumeDataMessage.Data);
                processedMessages.Add(setVolumeDataMessage);
            }
            // Colour table, threshold, gain, opacity and iso level are applied after size and
            // data, in that fixed order, each by its own call.
            SetVolumeColorTableMessage setVolumeColorTableMessage;
            if (messageQueue.GetLastMessageOfType(out setVolumeColorTableMessage))
            {
                _contextOTK3D.SetColorTable(setVolumeColorTableMessage.Table);
                processedMessages.Add(setVolumeColorTableMessage);
            }
            SetVolumeThresholdMessage setVolumeThresholdMessage;
            if (messageQueue.GetLastMessageOfType(out setVolumeThresholdMessage))
            {
                _contextOTK3D.SetThreshold(setVolumeThresholdMessage.Threshold);
                processedMessages.Add(setVolumeThresholdMessage);
            }
            SetVolumeGainMessage setVolumeGainMessage;
            if (messageQueue.GetLastMessageOfType(out setVolumeGainMessage))
            {
                _contextOTK3D.SetGain(setVolumeGainMessage.Gain);
                processedMessages.Add(setVolumeGainMessage);
            }
            SetVolumeOpacityMessage setVolumeOpacityMessage;
            if (messageQueue.GetLastMessageOfType(out setVolumeOpacityMessage))
            {
                _contextOTK3D.SetOpacity(setVolumeOpacityMessage.Opacity);
                processedMessages.Add(setVolumeOpacityMessage);
            }
            SetIsoLevelMessage setIsoLevelMessage;
            if (messageQueue.GetLastMessageOfType(out setIsoLevelMessage))
            {
                _contextOTK3D.SetIsoLevel(setIsoLevelMessage.IsoLevel);
                processedMessages.Add(setIsoLevelMessage);
            }

            SetVolumeBoundingBoxColorMessage setVolumeBoundingBoxColorMessage;
            if (messageQueue.GetLastMessageOfType(out setVolumeBoundingBoxColorMessage))
            {
                processedMessages.Add(setVolumeBoundingBoxColorMessage);
            }

            return processedMessages;
        }
    }
}
