/*
 * Turns queued messages into settings on a SingleChartRenderingContext. Each CheckMessages pass
 * first handles the base class's messages. It then takes only the most recent gain, data,
 * viewport, colour, visibility and filling message and applies each to the context. Every message
 * it applied is added to the returned list.
 */
namespace Renderer1D
{
    using RenderingEngine;
    using System.Collections.Generic;
    using VisualizationComponentInterfaces;

    public class SingleChartRenderingEngine : RenderingEngine1DBase<ColorData>, IRenderingEngine1DColorData
    {
        /// <summary>
        /// Set by AssignChartContext. It must run before CheckMessages, which uses this typed
        /// reference for the single-chart setters.
        /// </summary>
        private SingleChartRenderingContext _ContextInstance;

        protected override IRenderingContext1D<ColorData> AssignChartContext() =>
            this._ContextInstance = new SingleChartRenderingContext();

        protected override List<Message> CheckMessages()
        {
            var messageQueue = this.messageQueue;
            List<Message> processedMessages = new List<Message>();

            // Here the base messages come first, unlike the multi-chart engine, which applies its
            // count message before them.
            processedMessages.AddRange(base.CheckMessages());

            SGMessage sgMessage;
            if (messageQueue.GetLastMessageOfType(out sgMessage))
            {
                this._ContextInstance.SetGain(sgMessage.SG);
                processedMessages.Add(sgMessage);
            }

            NewDataMessage dataMessage;
            // Only the newest data array reaches the renderer. Earlier data messages in the same
            // pass are not forwarded.
            if (messageQueue.GetLastMessageOfType(out dataMessage))
            {
                this._ContextInstance.SetData(dataMessage.Data);
                processedMessages.Add(dataMessage);
            }

            ViewPortMessage viewMessage;
            if (messageQueue.GetLastMessageOfType(out viewMessage))
            {
                // The message's Id is ignored here, because there is only one curve.
                this._ContextInstance.SetViewport(viewMessage.Start, viewMessage.Length);
                processedMessages.Add(viewMessage);
            }

            ChartColorMessage colorMessage;
            if (messageQueue.GetLastMessageOfType(out colorMessage))
            {
                this._ContextInstance.ChartColor = colorMessage.ChartColor;
                processedMessages.Add(colorMessage);
            }

            ChartVisibleMessage visibleMessage;
            if (messageQueue.GetLastMessageOfType(out visibleMessage))
            {
                this._ContextInstance.SetCurveVisibility(visibleMessage.ChartVisible);
                processedMessages.Add(visibleMessage);
            }

            ChartFillingMessage fillingMessage;
            if (messageQueue.GetLastMessageOfType(out fillingMessage))
            {
                // One filling message sets both the fill flag and the opacity together.
                this._ContextInstance.IsFilled = fillingMessage.IsFilled;
                this._ContextInstance.FillOpacity = fillingMessage.FillOpacity;
                processedMessages.Add(fillingMessage);
            }

            // The list holds only messages that were actually applied, so types with no message in
            // the queue add nothing.
            return processedMessages;
        }
    }
}
