/*
 * Reads the production date from the project's user-request variables. It returns a FluentResults
 * failure with a localized message in four cases: no project, no variable with that exact name, a
 * null value, or a value that is not a DateTime.
 */
using Common;
using FluentResults;
using System;
using System.Linq;

namespace SimplePacking.Model.Common.Services.ProductionDate
{
    internal class ProductionDateProvider : IProductionDateProvider
    {
        public Result<DateTime> GetProductionDate(Project project)
        {
            if (project == null)
            {
                return Result.Fail<DateTime>(Resource.ProductionDate_ProjectNotLoaded);
            }

            // The name comparison is exact and case-sensitive, and the first match is used if
            // several variables share the name.
            Variable productionDateVariable = project.UserRequestVariables
                .FirstOrDefault(v => v.Name == "ДатаПроизводства");

            if (productionDateVariable == null)
            {
                return Result.Fail<DateTime>(string.Format(Resource.ProductionDate_VariableNotFound, "ДатаПроизводства"));
            }

            if (productionDateVariable.Value == null)
            {
                return Result.Fail<DateTime>(string.Format(Resource.ProductionDate_NotSet, "ДатаПроизводства"));
            }

            // Only a boxed DateTime is accepted. A date stored as a string is reported as the
            // wrong type and is not parsed.
            if (productionDateVariable.Value is DateTime dateTimeValue)
            {
                return Result.Ok(dateTimeValue);
            }

            return Result.Fail<DateTime>(string.Format(Resource.ProductionDate_InvalidType, "ДатаПроизводства"));
        }
    }
}
