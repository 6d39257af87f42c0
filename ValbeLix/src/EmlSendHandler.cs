/*
 * Sends Graph messages through a list of registered apps in round robin, moving to the next app
 * after every call whether or not the send succeeded. An app whose send fails with
 * ApplicationThrottled is set aside for 30 minutes, and the call returns false without retrying
 * the message here; a call that lands on a set-aside app also returns false. When every app is
 * set aside, the call sleeps five minutes, clears all marks and returns false. Any other failure
 * is rethrown with the app index.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Graph;
using BELSAVELGraphService.Interfaces;

namespace ValbeLix
{
    public interface IEmlSendHandler
    {
        Task<bool> SendEmailAsync(Message message);
    }
    class EmlSendHandler : IEmlSendHandler
    {
        private LoggerLibrary.ILogger _logger;
        private int _serviceIndex;
        private int _maxIndex;
        private List<IGraphService> _graphServices;
        /// <summary>
        /// Maps an app index to the time its throttling ends. Expired entries are removed lazily,
        /// when that index comes up again.
        /// </summary>
        private Dictionary<int, DateTime> ThrottledIndexes = new Dictionary<int, DateTime>();

        public EmlSendHandler(IGetGraphServices graphServices,LoggerLibrary.ILogger logger)
        {
            _logger = logger;
            _logger.Instance.WriteToLog(EventLogEntryType.Information, "Initialize GaraphAPI.");
            try
	        {
                _graphServices = graphServices.GetGraphServices();
                _maxIndex = _graphServices.Count - 1;

                _logger.Instance.WriteToLog(EventLogEntryType.Information, $"Number of applications: {_graphServices.Count}");
            }
            catch (Exception ex)
            {
                _logger.Instance.WriteToLog(EventLogEntryType.Error, $"ERROR initializing the GraphAPI: {ex.Message}");
            }
        }

        public async Task<bool> SendEmailAsync(Message message)
        {
            var success = true;
            try
            {
                // A count below the app count means at least one app is not marked. With three
                // apps and two marked, the current index is tried.
                if (ThrottledIndexes.Count() < _maxIndex + 1)
                {
                    if (!IsIndexThrottled(_serviceIndex))
                    {
                        await _graphServices[_serviceIndex].ApplicationClient().CreateEmailAndSendAnyUserAsync(message);
                    }
                    else
                    {
                        // Nothing was sent, so the caller keeps the message for the next app.
                        success = false;
                    }
                }
                else
                {
                    _logger.Instance.WriteToLog(EventLogEntryType.Warning, "All applications throttled, the transmitter waits 5min.");
                    Thread.Sleep(5 * 60 * 1000);
                    ThrottledIndexes.Clear();
                    success = false;
                }
            }
            catch (Exception ex)
            {
                if (ApplicationIsThrottled(ex))
                {
                    success = false;
                }
                else
                {
                    // Other errors are wrapped with the app index and passed to the caller, and
                    // the finally block still moves on to the next app.
                    throw new Exception($"App_{_serviceIndex}: Error sending the email", ex);
                }
            }
            finally
            {
                // With three apps the index runs 0, 1, 2 and then back to 0.
                _serviceIndex = _serviceIndex < _maxIndex ? _serviceIndex + 1 : 0;
            }

            return success;
        }

        private bool IsIndexThrottled(int serviceIndex)
        {
            if (ThrottledIndexes.ContainsKey(serviceIndex))
            {
                if (ThrottledIndexes[serviceIndex] < DateTime.Now)
                {
                    ThrottledIndexes.Remove(serviceIndex);
                    return false;
                }

                return true;
            }
            return false;
        }

        private bool ApplicationIsThrottled(Exception ex, int recursionDepth = 0)
        {
            // Looks at no more than ten levels of inner exceptions.
            if(recursionDepth >= 10)
            {
                return false;
            }

            if (ex.Message.Contains("ApplicationThrottled"))
            {
                // The finally block has not run yet, so _serviceIndex still points at the app that
                // failed.
                ThrottledIndexes.Add(_serviceIndex, DateTime.Now.AddMinutes(30d));
                return true;
            }

            if(ex.InnerException != null)
            {
                return ApplicationIsThrottled(ex.InnerException, recursionDepth+1);
            }

            return false;
        }
    }
}
