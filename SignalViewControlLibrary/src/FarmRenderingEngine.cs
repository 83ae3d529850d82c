/*
 * Rendering engine for the farm view that creates a FarmRenderingContext. On each message check it
 * applies queued settings to that context in a fixed order and returns the messages it acted on.
 * Only the newest message of each type is applied, so repeated messages of one kind collapse into
 * one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenderingEngine;
using VisualizationComponentInterfaces;

namespace SignalViewControlLibrary
{
    public class FarmRenderingEngine : RenderingEngineBase<ColorData>
    {
        /// <summary>
        /// Kept with its concrete type so the farm-specific setters, which the interface type
        /// lacks, can be called.
        /// </summary>
        protected FarmRenderingContext _ContextInstance;
        protected override VisualizationComponentInterfaces.IRenderingContext<ColorData> CreateContext()
        {
            return _ContextInstance = new FarmRenderingContext();
        }

        protected override List<Message> CheckMessages()
        {
            IMessageQueue mq = messageQueue;

            List<Message> consumedMessages = new List<Message>();

            ColorTableMessage ctm;
            if (mq.GetLastMessageOfType(out ctm))
            {
                ColorTables.ColorTable ct = ctm.Table;
                _ContextInstance.SetColorTable(ct);
                consumedMessages.Add(ctm);
            }

            WindowSizeMessage wsm;
            if (mq.GetLastMessageOfType(out wsm))
            {
                int width = wsm.Width;
                int height = wsm.Height;
                _ContextInstance.SetBitmapSize(width, height);
                consumedMessages.Add(wsm);
            }

            // Data size is applied before new data because SetDataSize reallocates the sample
            // grid, which would discard data copied earlier in the same pass. It also resets the
            // pan, so the zoom message below must come after it.
            List<DataSizeMessage> sms;
            if (mq.GetAllMessageOfType(out sms))
            {
                // Sorting by TimeStamp descending makes First the newest when several are queued.
                if (sms.Count > 1) // message might have been deleted, let's check
                    sms = sms.OrderByDescending(ms => ms.TimeStamp).ToList();

                DataSizeMessage sm = sms.First();
                _ContextInstance.SetDataSize(sm.Length, sm.Range);
                consumedMessages.Add(sm);
            }

            List<ZoomHorizonalMessage> hzms;
            if (mq.GetAllMessageOfType(out hzms))
            {
                if (hzms.Count > 1) // message might have been deleted, let's check
                    hzms = hzms.OrderByDescending(ms => ms.TimeStamp).ToList();

                ZoomHorizonalMessage hzm = hzms.First();
                _ContextInstance.SetPan(hzm.Start, hzm.Length);
                consumedMessages.Add(hzm);
            }

            NewDataMessage ndm;
            if (mq.GetLastMessageOfType(out ndm))
            {
                _ContextInstance.SetData(ndm.Data);
                consumedMessages.Add(ndm);
            }

            return consumedMessages;
        }
    }
}
