/*
 * Turns queued messages into calls on a MultipleChartRenderingContext. AssignChartContext creates
 * the context and also keeps it in a typed field, so CheckMessages can reach the per-curve
 * methods. Each CheckMessages pass works in a fixed order. It applies the latest chart-count
 * message, then whatever the base class handles, then every viewport, data, colour and visibility
 * message in queue order. It returns all the messages it applied.
 */
namespace Renderer1D
{
    using RenderingEngine;
    using System.Collections.Generic;
    using VisualizationComponentInterfaces;

    public class MultipleChartRenderingEngine : RenderingEngine1DBase<ColorData>, IRenderingEngine1DColorData
    {
        /// <summary>
        /// Refers to the same object that AssignChartContext returns. It stays null until that
        /// method runs, so CheckMessages depends on it having been called first.
        /// </summary>
        private MultipleChartRenderingContext _ContextInstance;

        /// <summary>
        /// The assignment expression stores the new context in the field and returns that same
        /// instance.
        /// </summary>
        protected override IRenderingContext1D<ColorData> AssignChartContext() =>
            this._ContextInstance = new MultipleChartRenderingContext();

        protected override List<Message> CheckMessages()
        {
            var messageQueue = this.messageQueue;
            List<Message> processedMessages = new List<Message>();

            ChartCountMessage countMessage;
            // Only the last count message matters. It is applied before the per-curve messages
            // below, so their ids are handled after the curve count has been updated.
            if (messageQueue.GetLastMessageOfType(out countMessage))
            {
                this._ContextInstance.SetCurveCount(countMessage.Count);
                processedMessages.Add(countMessage);
            }

            // The base class's messages are handled between the count and the per-curve settings.
            processedMessages.AddRange(base.CheckMessages());

            List<ViewPortMessage> viewPortMessages;

            // Unlike the count, every message of these types is applied, because each one can
            // target a different curve id. For example, viewport messages for id 0 and id 1 are
            // both forwarded. If two messages share an id, the later one wins because it is
            // applied last.
            if (messageQueue.GetAllMessageOfType(out viewPortMessages))
            {
                foreach (ViewPortMessage viewMessage in viewPortMessages)
                {
                    this._ContextInstance.SetCurveVisibilityRange(viewMessage.Id, viewMessage.Start, viewMessage.Length);
                }

                processedMessages.AddRange(viewPortMessages);
            }

            List<NewDataMessage> newDataMessages;

            if (messageQueue.GetAllMessageOfType(out newDataMessages))
            {
                foreach (NewDataMessage dataMessage in newDataMessages)
                {
                    // The data array is handed on as the message holds it.
                    this._ContextInstance.SetData(dataMessage.Id, dataMessage.Data);
                }

                processedMessages.AddRange(newDataMessages);
            }

            List<ChartColorMessage> colorMessages;

            if (messageQueue.GetAllMessageOfType(out colorMessages))
            {
                foreach (ChartColorMessage colorMessage in colorMessages)
                {
                    this._ContextInstance.SetCurveColor(colorMessage.Id, colorMessage.ChartColor);
                }

                processedMessages.AddRange(colorMessages);
            }

            List<ChartVisibleMessage> visibleMessages;

            if (messageQueue.GetAllMessageOfType(out visibleMessages))
            {
                foreach (ChartVisibleMessage visibleMessage in visibleMessages)
                {
                    this._ContextInstance.SetCurveVisibility(visibleMessage.Id, visibleMessage.ChartVisible);
                }

                processedMessages.AddRange(visibleMessages);
            }

            // Holds every message applied in this pass, in the order it was handled, including the
            // ones added by the base class.
            return processedMessages;
        }
    }
}
