/*
 * Renders one FeedbackContent as a message body in three markups: plain text, HTML and wiki text.
 * Each method fills a fixed template with string.Format and replaces blank fields (null, empty or
 * whitespace) with fallback wording. Each also reduces the attachment list to a single sentence.
 * Only the HTML variant escapes user-supplied text, and only the wiki variant includes the
 * reporter's email.
 */
using System;
using System.Linq;
using System.Net;
using WPFShared;

namespace FeedbackReporter
{
    public static class FeedbackContentFormatter
    {
        /// <summary>
        /// Null attachments and an empty list both produce "No attachments provided.", while any
        /// entry gives "See also attachments." without listing file names.
        /// </summary>
        public static string GetPlainContent(FeedbackContent content)
        {
            // Values are inserted verbatim, so a Reporter of "   " makes the line read "Reporter's
            // name is unknown". ReportTime goes through the F specifier under the current culture.
            var result = string.Format(@"Hello. 

We have a feedback from our customer. Please see details below. 

Reporter's name is {0}

{1}

Report composed at {2:F}

Type of feedback: {3}

Customer provided {4}

{5}

Sincerely, 
your automatic feedback informer <3",
                //Hello 
                string.IsNullOrWhiteSpace(content.Reporter)
                    ? "unknown"
                    : content.Reporter,
                //Serial number
                string.IsNullOrWhiteSpace(content.ReporterSerial)
                    ? "No customer's serial number detected."
                    : "Customer's serial number: " + content.ReporterSerial,
                //Report composed at ...
                content.ReportTime,
                //Type of feedback:
                content.ReportType,

                //Description or no description        
                string.IsNullOrWhiteSpace(content.Description)
                    ? "no description"
                    : "description: " + content.Description,
                //Custom provided attachments or no attachments 
                content.Attachments == null || content.Attachments.Count == 0 ? "No attachments provided." : "See also attachments.");

            return result;
        }

        public static string GetHTMLContent(FeedbackContent content)
        {
            // Reporter, serial, report type and description pass through WebUtility.HtmlEncode.
            // For example, a description "a<b" becomes "description: <p>a&lt;b</p>", nested inside
            // the template's own paragraph. Fallback texts stay unbolded, and only supplied values
            // are wrapped in <b>.
            var result = string.Format(
                @"<p>Hello.</p>

<p>We have a feedback from our customer. Please see details below. </p>

<p>Reporter's name is {0}</p>

<p>{1}</p>

<p>Report composed at <b>{2:F}</b></p>

<p>Type of feedback: <b>{3}</b></p>

<p>Customer provided {4}

<p>{5}</p>

<p>Sincerely, <br>
your automatic feedback informer <3</p>",
                //Hello 
                string.IsNullOrWhiteSpace(content.Reporter)
                    ? "unknown"
                    : "<b>" + WebUtility.HtmlEncode(content.Reporter) + "</b>",
                //Serial number
                string.IsNullOrWhiteSpace(content.ReporterSerial)
                    ? "No customer's serial number detected."
                    : "Customer's serial number: <b>" + WebUtility.HtmlEncode(content.ReporterSerial) + "</b>",
                //Report composed at ...
                content.ReportTime,
                //Type of feedback:
                WebUtility.HtmlEncode(Convert.ToString(content.ReportType)),

                //Description or no description        
                string.IsNullOrWhiteSpace(content.Description)
                    ? "no description"
                    : "description: <p>" + WebUtility.HtmlEncode(content.Description) + "</p>",
                //Custom provided attachments or no attachments 
                content.Attachments == null || content.Attachments.Count == 0 ? "No attachments provided." : "See also attachments."
            );
            return result;
        }

        public static string GetWikiContent(FeedbackContent content)
        {
            // Starts with an h1. heading marker, marks values as bold with asterisks and
            // italicises the closing line with underscores. The description sits between two ----
            // lines. Nothing is escaped, so asterisks or underscores in user text pass straight
            // into the markup. A null ReportType prints as unknown.
            var result = string.Format(@"h1. Hello.
We have a feedback from our customer. Please see details below.

Reporter's name is *{0}*

Reporter's email is *{1}*

{2}

Report composed at *{3:F}*

Type of feedback: *{4}*

Customer provided {5}

{6}

Sincerely,
_your automatic feedback informer <3_",
                //Hello 
                string.IsNullOrWhiteSpace(content.Reporter)
                    ? "unknown"
                    : content.Reporter ?? "",
                //email
                string.IsNullOrWhiteSpace(content.ReporterEmail)
                    ? "unknown"
                    : content.ReporterEmail ?? "",
                //Serial number
                string.IsNullOrWhiteSpace(content.ReporterSerial)
                    ? "No customer's serial number detected."
                    : "Customer's serial number: *" + content.ReporterSerial + "*",
                //Report composed at ...
                content.ReportTime,
                //Type of feedback:
                content.ReportType ?? "unknown",

                //Description or no description        
                string.IsNullOrWhiteSpace(content.Description)
                    ? "no description"
                    : "description: \n---- " + content.Description + " \n----",
                //Custom provided attachments or no attachments 
                content.Attachments == null || content.Attachments.Count == 0 ? "No attachments provided." : "See also attachments."
            );
            return result;
        }
    }
}
