/*
 * Supplies the shared message handling for the 2D scan engines, which differ only in the context
 * type each one creates. Subclasses assign the protected _context in their CreateOTK3DContext
 * overrides. CheckOtherMessages then drives that context from the message queue. After the base
 * class has handled its own messages, it applies the newest view mode and iso-surface colour, then
 * the newest slice index and gate range for each of the X, Y and Z axes, and finally the all-gates
 * switch. Every message it acts on is appended to the list it returns.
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
    /// <summary>
    /// This class is abstract and declares no CreateOTK3DContext of its own, so each concrete
    /// subclass supplies the context and stores it in _context.
    /// </summary>
    public abstract class VolumeData2DRenderingEngine : RenderingEngineBaseDataOTK3D
    {

		#region PROTECTED VARIABLES

		/// <summary>
		/// Typed handle on the context that the subclass created, used to call the view, slice and
		/// gate setters. It is null until CreateOTK3DContext runs, so CheckOtherMessages assumes
		/// that call has already happened.
		/// </summary>
		protected VolumeData2DRenderingContext _context;

		#endregion

		#region PROTECTED OVERRIDES

        // checks for other messages that renderer needs to implement from outer code side
        protected override List<Message> CheckOtherMessages()
        {
            // GET ALL ACTION MESSAGES
            IMessageQueue q = messageQueue;

			// The base messages are handled first and its list is extended rather than replaced,
			// so the caller gets the base results followed by the ones added here.
			List<Message> processedMessages = base.CheckOtherMessages();

			// get the latest message ChangeViewModeMessage if posted, process it, and add it to processed action messages
			ChangeViewModeMessage msgChangeViewModeMessage;
			// Only the single message that GetLastMessageOfType returns is applied, so several
			// view-mode posts in one pass lead to one switch.
			if ( q.GetLastMessageOfType<ChangeViewModeMessage>( out msgChangeViewModeMessage ) )
			{
				// A ViewMode value that none of these four cases matches changes nothing on the
				// context, but the message is still added as processed below.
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

			// get the latest message SetColorMaterialMessage if posted, process it, and add it to processed action messages
			SetIsoSurfaceColorMessage msgSetColorMaterialMessage;
			if ( q.GetLastMessageOfType<SetIsoSurfaceColorMessage>( out msgSetColorMaterialMessage ) )
			{
				_context.SetIsoSurfaceColor( msgSetColorMaterialMessage.R, msgSetColorMaterialMessage.G, msgSetColorMaterialMessage.B );
				processedMessages.Add( msgSetColorMaterialMessage );
			}

			List<SetSliceIndexMessage> lstsetsliceindexmessage;
			List<SetGateIndexMessage> lstsetgateindexmessage;
			UseAllGates msgUseAllGates;

			if ( q.GetAllMessageOfType<SetSliceIndexMessage>( out lstsetsliceindexmessage ) )
            {
                // Sorting newest first lets First() below pick the most recent message for each
                // axis, and a single message needs no sort. For example, X messages stamped 5 and
                // 9 and a Y message stamped 7 sort as 9, 7, 5. X then takes its index from 9 and Y
                // from 7, and the Z slice is left unchanged.
                if ( lstsetsliceindexmessage.Count > 1 )
                {
                    lstsetsliceindexmessage = lstsetsliceindexmessage.OrderByDescending( ms => ms.TimeStamp ).ToList();
                }

                List<SetSliceIndexMessage> lstsetsliceindexmessageX = ( lstsetsliceindexmessage ).Where( x => x.Dimension == SetSliceIndexMessage.DimensionEnum.X ).ToList();

                if ( lstsetsliceindexmessageX.Count > 0 )
                {
                    SetSliceIndexMessage setsliceindexmessageX = lstsetsliceindexmessageX.First();
                    _context.SetSliceXIndex( setsliceindexmessageX.Index );
                    // Only the winning message for this axis is reported; older X messages from
                    // the same list are not added to the returned list.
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

            // Gates follow the same newest-per-axis rule as slices, and the begin and end index go
            // together so that each axis range is set in one call.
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

			// get the last message UseAllGates if posted, process it, and add it to processed action messages
			if ( q.GetLastMessageOfType<UseAllGates>( out msgUseAllGates ) )
			{
				// This is handled after the per-axis gates, so when both arrive in one pass the
				// all-gates switch is applied last.
				_context.UseAllGates( msgUseAllGates.Use );
				processedMessages.Add( msgUseAllGates );
			}

			// The returned list holds the base results plus only the messages acted on here.
			return processedMessages;
        }

		#endregion
    }
}
