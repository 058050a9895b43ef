/*
 * Pulls this device's production tasks from the exchange service and replaces the stored copies.
 * Tasks without a TaskId are dropped. Stored tasks whose TaskId was received are deleted with
 * their lines, and the received tasks are inserted fresh, all in one SaveChanges. A failed fetch
 * returns its errors and leaves the store untouched.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FluentResults;
using Microsoft.EntityFrameworkCore;
using SimplePacking.Model.Common.Services.ApplicationData;
using SimplePacking.Model.Common.Services.Exchange;
using SimplePacking.Model.Common.Services.HonestSign.DataContexts;

namespace SimplePacking.Model.OperatorWorkplace.Services.ProductionTasks
{
    public interface IProductionTaskExchangeService
    {
        /// <summary>
        /// Takes this device's production tasks from the exchange directory into the local store.
        /// </summary>
        Task<Result> ExchangeAsync(IExchangeService exchangeService, string deviceCode, CancellationToken cancellationToken);
    }

    /// <summary>
    /// A task received again replaces the stored one with the same TaskId.
    /// </summary>
    internal class ProductionTaskExchangeService : IProductionTaskExchangeService
    {
        private readonly IApplicationData _applicationData;

        public ProductionTaskExchangeService(IApplicationData applicationData)
        {
            _applicationData = applicationData;
        }

        public async Task<Result> ExchangeAsync(IExchangeService exchangeService, string deviceCode, CancellationToken cancellationToken)
        {
            var tasksResult = await exchangeService.GetProductionTasksAsync(deviceCode, cancellationToken);
            if (tasksResult.IsFailed)
            {
                return Result.Fail(tasksResult.Errors);
            }

            var received = tasksResult.Value.Where(t => !string.IsNullOrEmpty(t.TaskId)).ToList();
            var taskIds = received.Select(t => t.TaskId).ToList();
            using var dataContext = new HonestSignDataContext(_applicationData);
            // Lines are loaded with their tasks, so they are tracked and removed along with them.
            dataContext.ProductionTasks.RemoveRange(await dataContext.ProductionTasks.Include(t => t.Lines).Where(t => taskIds.Contains(t.TaskId)).ToListAsync(cancellationToken));
            foreach (var task in received)
            {
                // Ids from the exchange are reset to the default, so the database assigns new keys
                // and the inserts do not clash with the rows being removed.
                task.Id = 0;
                task.Lines.ForEach(line => line.Id = 0);
                dataContext.ProductionTasks.Add(task);
            }

            await dataContext.SaveChangesAsync(cancellationToken);
            return Result.Ok();
        }
    }
}
