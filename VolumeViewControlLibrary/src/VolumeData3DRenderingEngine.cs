/*
 * Drives a 3D volume view from posted messages. CreateOTK3DContext builds a
 * VolumeData3DRenderingContext, hands it to the base class and keeps a typed reference in
 * _context. CheckOtherMessages uses that reference after the base class has processed its own
 * messages. It applies the newest bounding-box colour, iso-surface colour, bounding-box and
 * navigator visibility and view mode. Then, for each of the X, Y and Z axes, it applies the newest
 * slice index, gate index range and gate position range by timestamp, and it appends each message
 * it acts on to the returned list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rules;

using RenderingEngine;
using OpenTKBasedRenderer3D;

using ColorTables;

namespace VolumeViewControlLibrary
{
    public class VolumeData3DRenderingEngine : RenderingEngineBaseDataOTK3D
    {

        #region PRIVATE VARIABLES

        /// <summary>
        /// This is the same object the base class receives from CreateOTK3DContext, kept with its
        /// concrete type so that 3D-only setters such as the bounding box and navigator calls are
        /// reachable. It is null until that method runs.
        /// </summary>
        private VolumeData3DRenderingContext _context;

        #endregion

        #region PUBLIC METHODS

        // constructor
        public VolumeData3DRenderingEngine()
        {
 
        }

        #endregion

        #region PROTECTED OVERRIDES


        protected override IRenderingContextDataOTK3D CreateOTK3DContext()
        {
            // The assignment expression both stores the new context and returns it, so the field
            // and the base class hold the same instance.
            return _context = new VolumeData3DRenderingContext();
        }

        // checks for other messages that renderer needs to implement from outer code side
        protected override List<Message> CheckOtherMessages()
        {
            // The base class processes its messages first, and its list is extended here rather
            // than replaced, so its results come first in the returned list.
            List<Message> processedMessages = base.CheckOtherMessages();


            // GET ALL ACTION MESSAGES
            IMessageQueue q = messageQueue;


            // get the latest message SetVolumeBoundingBoxColorMessage if posted, process it, and add it to processed action messages
            SetVolumeBoundingBoxColorMessage msgSetVolumeBoundingBoxColorMessage;
            // Each single-value setting uses only the one message that GetLastMessageOfType
            // returns, so repeated posts of one type within a pass produce one call on the
            // context.
            if ( q.GetLastMessageOfType<SetVolumeBoundingBoxColorMessage>( out msgSetVolumeBoundingBoxColorMessage ) )
            {
                _context.SetBoundingBoxColor( msgSetVolumeBoundingBoxColorMessage.R,  msgSetVolumeBoundingBoxColorMessage.G, msgSetVolumeBoundingBoxColorMessage.B );
                processedMessages.Add( msgSetVolumeBoundingBoxColorMessage );
            }


            // get the latest message SetColorMaterialMessage if posted, process it, and add it to processed action messages
            SetIsoSurfaceColorMessage msgSetColorMaterialMessage;
            if ( q.GetLastMessageOfType<SetIsoSurfaceColorMessage>( out msgSetColorMaterialMessage ) )
            {
                _context.SetIsoSurfaceColor( msgSetColorMaterialMessage.R, msgSetColorMaterialMessage.G, msgSetColorMaterialMessage.B );
                processedMessages.Add( msgSetColorMaterialMessage );
            }


            // get the latest message ShowVolumeBoundingBox if posted, process it, and add it to processed action messages
            ShowVolumeBoundingBoxMessage msgShowVolumeBoundingBoxMessage;
            if ( q.GetLastMessageOfType<ShowVolumeBoundingBoxMessage>( out msgShowVolumeBoundingBoxMessage ) )
            {
                // The Show flag is passed straight through, so this one message type both shows
                // and hides the box.
                _context.ShowVolumeBoundingBox( msgShowVolumeBoundingBoxMessage.Show );
                processedMessages.Add( msgShowVolumeBoundingBoxMessage );
            }

            
            // get the latest message ShowNavigatorMessage if posted, process it, and add it to processed action messages
            ShowNavigatorMessage msgShowNavigatorMessage;
            if ( q.GetLastMessageOfType<ShowNavigatorMessage>( out msgShowNavigatorMessage ) )
            {
                _context.ShowNavigator( msgShowNavigatorMessage.Show );
                processedMessages.Add( msgShowNavigatorMessage );
            }


            // get the latest message ChangeViewModeMessage if posted, process it, and add it to processed action messages
            ChangeViewModeMessage msgChangeViewModeMessage;
            if ( q.GetLastMessageOfType<ChangeViewModeMessage>( out msgChangeViewModeMessage ) )
            {
                // A ViewMode value that none of the four cases matches leaves the context
                // unchanged, yet the message is still added as processed.
                switch ( msgChangeViewModeMessage.ViewMode )
                {
                    case ChangeViewModeMessage.ViewModeEnum.MIP:
                        _context.ShowMipVolume();
                        break;

                    case ChangeViewModeMessage.ViewModeEnum.TEXTURE:
                        _context.ShowTextureVolume();
                        break;

                    case ChangeViewModeMessage.ViewModeEnum.ISO:
                        _context.ShowIsoVolume();
                        break;

					case ChangeViewModeMessage.ViewModeEnum.SLICES:
						_context.ShowSlicedVolume();
						break;
                }
                processedMessages.Add( msgChangeViewModeMessage );
            }

            // Per-axis messages are read as whole lists because X, Y and Z each take their own
            // newest message from the same batch.
            List<SetSliceIndexMessage> lstsetsliceindexmessage;
            List<SetGateIndexMessage> lstsetgateindexmessage;
            List<SetGatePositionMessage> lstsetgatepositionmessage;
            if ( q.GetAllMessageOfType<SetSliceIndexMessage>( out lstsetsliceindexmessage ) )
            {
                // A newest-first sort lets First() pick the latest message for each axis, and a
                // single message needs no sort. For example, X messages stamped 3 and 8 and a Z
                // message stamped 5 sort as 8, 5, 3. X then uses the index from 8 and Z the index
                // from 5, while Y keeps its current slice.
                if ( lstsetsliceindexmessage.Count > 1 )
                {
                    lstsetsliceindexmessage = lstsetsliceindexmessage.OrderByDescending( ms => ms.TimeStamp ).ToList();
                }

                List<SetSliceIndexMessage> lstsetsliceindexmessageX = ( lstsetsliceindexmessage ).Where( x => x.Dimension == SetSliceIndexMessage.DimensionEnum.X ).ToList();

                if ( lstsetsliceindexmessageX.Count > 0 )
                {
                    SetSliceIndexMessage setsliceindexmessageX = lstsetsliceindexmessageX.First();
                    _context.SetSliceXIndex( setsliceindexmessageX.Index );
                    // Only the newest X message is reported as processed; older X entries from the
                    // same list are not added.
                    processedMessages.Add( setsliceindexmessageX );
                }

                List<SetSliceIndexMessage> lstsetsliceindexmessageY = ( lstsetsliceindexmessage ).Where( x => x.Dimension == SetSliceIndexMessage.DimensionEnum.Y ).ToList();

                if ( lstsetsliceindexmessageY.Count > 0 )
                {
                    SetSliceIndexMessage setsliceindexmessageY = lstsetsliceindexmessageY.First();
                    _context.SetSliceYIndex( setsliceindexmessageY.Index );
                    processedMessages.Add( setsliceindexmessageY );
                }

                List<SetSliceIndexMessage> lstsetsliceindexmessageZ = ( lstsetsliceindexmessage ).Where( x => x.Dimension == SetSliceIndexMessage.DimensionEnum.Z ).ToList();

                if ( lstsetsliceindexmessageZ.Count > 0 )
                {
                    SetSliceIndexMessage setsliceindexmessageZ = lstsetsliceindexmessageZ.First();
                    _context.SetSliceZIndex( setsliceindexmessageZ.Index );
                    processedMessages.Add( setsliceindexmessageZ );
                }
            }

            // Gate index ranges follow the same newest-per-axis rule, and the begin and end index
            // go to the context together in one call.
            if ( q.GetAllMessageOfType<SetGateIndexMessage>( out lstsetgateindexmessage ) )
            {
                if ( lstsetgateindexmessage.Count > 1 )
                {
                    lstsetgateindexmessage = lstsetgateindexmessage.OrderByDescending( ms => ms.TimeStamp ).ToList();
                }

                List<SetGateIndexMessage> lstsetgatexmessageX = ( lstsetgateindexmessage ).Where( x => x.Dimension == SetGateIndexMessage.DimensionEnum.X ).ToList();

                if ( lstsetgatexmessageX.Count > 0 )
                {
                    SetGateIndexMessage setgatexmessageX = lstsetgatexmessageX.First();
                    _context.SetGateXIndex( setgatexmessageX.BeginIndex, setgatexmessageX.EndIndex );
                    processedMessages.Add( setgatexmessageX );
                }

                List<SetGateIndexMessage> lstsetgatexmessageY = ( lstsetgateindexmessage ).Where( x => x.Dimension == SetGateIndexMessage.DimensionEnum.Y ).ToList();

                if ( lstsetgatexmessageY.Count > 0 )
                {
                    SetGateIndexMessage setgatexmessageY = lstsetgatexmessageY.First();
                    _context.SetGateYIndex( setgatexmessageY.BeginIndex, setgatexmessageY.EndIndex );
                    processedMessages.Add( setgatexmessageY );
                }

                List<SetGateIndexMessage> lstsetgatexmessageZ = ( lstsetgateindexmessage ).Where( x => x.Dimension == SetGateIndexMessage.DimensionEnum.Z ).ToList();

                if ( lstsetgatexmessageZ.Count > 0 )
                {
                    SetGateIndexMessage setgatexmessageZ = lstsetgatexmessageZ.First();
                    _context.SetGateZIndex( setgatexmessageZ.BeginIndex, setgatexmessageZ.EndIndex );
                    processedMessages.Add( setgatexmessageZ );
                }
            }

            // Gate positions arrive as a separate message type from gate indices and are applied
            // after them. If both reach the same axis in one pass, the position call runs last: an
            // X index range and an X position range posted together reach SetGateXIndex first and
            // then SetGateXPosition.
            if ( q.GetAllMessageOfType<SetGatePositionMessage>( out lstsetgatepositionmessage ) )
            {
                if ( lstsetgatepositionmessage.Count > 1 )
                {
                    lstsetgatepositionmessage = lstsetgatepositionmessage.OrderByDescending( ms => ms.TimeStamp ).ToList();
                }

                List<SetGatePositionMessage> lstsetgatepositionmessageX = ( lstsetgatepositionmessage ).Where( x => x.Dimension == SetGatePositionMessage.DimensionEnum.X ).ToList();

                if ( lstsetgatepositionmessageX.Count > 0 )
                {
                    SetGatePositionMessage setgatepositionmessageX = lstsetgatepositionmessageX.First();
                    // The begin and end positions go together, so the X range is replaced in a
                    // single call.
                    _context.SetGateXPosition( setgatepositionmessageX.BeginPosition, setgatepositionmessageX.EndPosition );
                    processedMessages.Add( setgatepositionmessageX );
                }

                List<SetGatePositionMessage> lstsetgatepositionmessageY = ( lstsetgatepositionmessage ).Where( x => x.Dimension == SetGatePositionMessage.DimensionEnum.Y ).ToList();

                if ( lstsetgatepositionmessageY.Count > 0 )
                {
                    // A Y gate position sets the Y gate range on the context.
                    SetGatePositionMessage setgatepositionmessageY = lstsetgatepositionmessageY.First();
                    _context.SetGateYPosition( setgatepositionmessageY.BeginPosition, setgatepositionmessageY.EndPosition );
                    processedMessages.Add( setgatepositionmessageY );
                }

                List<SetGatePositionMessage> lstsetgatepositionmessageZ = ( lstsetgatepositionmessage ).Where( x => x.Dimension == SetGatePositionMessage.DimensionEnum.Z ).ToList();

                if ( lstsetgatepositionmessageZ.Count > 0 )
                {
                    // Likewise, a Z gate position sets the Z gate range on the context.
                    SetGatePositionMessage setgatepositionmessageZ = lstsetgatepositionmessageZ.First();
                    _context.SetGateZPosition( setgatepositionmessageZ.BeginPosition, setgatepositionmessageZ.EndPosition );
                    processedMessages.Add( setgatepositionmessageZ );
                }
            }

            // The returned list holds the base results plus only the messages acted on in this
            // method.
            return processedMessages;
        }

        #endregion
    }
}
