/*
 * Owns one StatisticsDataContext created from the application data and returns it through Context
 * until the session is disposed. After Dispose, reading Context throws ObjectDisposedException,
 * and the context itself is disposed once however often Dispose is called.
 */
using System;

using SimplePacking.Model.Common.Services.ApplicationData;

namespace SimplePacking.Model.Common.Services.Aggregation
{
    internal sealed class AggregationDbSession : IAggregationDbSession
    {
        private readonly StatisticsDataContext _context;
        private bool _disposed;

        public AggregationDbSession(IApplicationData applicationData)
        {
            _context = new StatisticsDataContext(applicationData);
        }

        public StatisticsDataContext Context
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(nameof(AggregationDbSession));
                }

                return _context;
            }
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            // The flag is set before the context is disposed, so a repeated Dispose call returns
            // early instead of disposing the context again.
            _disposed = true;
            _context.Dispose();
        }
    }
}
