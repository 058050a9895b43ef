/*
 * Models a production task with its lines, status and weight tolerance, together with the context
 * that holds the task currently being worked on.
 */
using System;
using System.Collections.Generic;

namespace SimplePacking.Model.Common.Services.ProductionTasks
{
    /// <summary>
    /// Производственное задание: план по номенклатуре для одного устройства.
    /// </summary>
    public class ProductionTask
    {
        public int Id { get; set; }
        public string TaskId { get; set; }
        public string DisplayName { get; set; }
        public string DeviceCode { get; set; }
        public ProductionTaskStatus Status { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime? SentAt { get; set; }
        public DateTime UpdatedAt { get; set; }
        /// <summary>
        /// Starts at the completion evaluator's default tolerance until it is set.
        /// </summary>
        public decimal WeightTolerancePercent { get; set; } = ProductionTaskCompletionEvaluator.DefaultWeightTolerancePercent;
        /// <summary>
        /// Starts as an empty list, so a new task can take lines at once.
        /// </summary>
        public List<ProductionTaskLine> Lines { get; set; } = new List<ProductionTaskLine>();
    }

    public enum ProductionTaskUnit
    {
        Pieces,
        Kg
    }

    public enum ProductionTaskStatus
    {
        Draft,
        Sent,
        InProgress,
        Completed,
        Cancelled
    }

    /// <summary>
    /// The production task the operator is working on; portions packed meanwhile carry its id.
    /// </summary>
    public interface IActiveProductionTaskContext
    {
        bool HasActiveTask { get; }
        string TaskId { get; }
    }

    internal class ActiveProductionTaskContext : IActiveProductionTaskContext
    {
        /// <summary>
        /// A null or empty TaskId means there is no active task, so clearing TaskId ends the active
        /// task.
        /// </summary>
        public bool HasActiveTask => !string.IsNullOrEmpty(TaskId);
        public string TaskId { get; set; }
    }
}
