/*
 * Gives a project's production date, or a failure when it cannot.
 */
using System;
using FluentResults;

namespace SimplePacking.Model.Common.Services.ProductionDate
{
    public interface IProductionDateProvider
    {
        Result<DateTime> GetProductionDate(global::Common.Project project);
    }
}
