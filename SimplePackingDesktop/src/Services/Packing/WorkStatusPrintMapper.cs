/*
 * Turns an open aggregation tree into packing-list pallet and box objects for printing, keeping
 * only entries that hold at least one portion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SimplePacking.Model.Common.Services.Aggregation.Models;
using SimplePacking.Model.OperatorWorkplace.Services.Packing;
using SimplePackingDesktop.Controls.PackingList;

namespace SimplePackingDesktop.Services.Packing;

/// <summary>Desktop: DTO → packing list pallets / boxes (ToPallet / ToBox).</summary>
internal sealed class WorkStatusPrintMapper : IWorkStatusPrintMapper
{
    /// <summary>
    /// A pallet is kept if any of its boxes has a non-empty Portions list; a pallet with one empty
    /// box and one three-portion box passes.
    /// </summary>
    public IReadOnlyList<object> MapPallets(
        OpenAggregationTreeDto tree,
        Common.Project project)
    {
        // A null tree or null pallet list gives an empty result instead of throwing.
        if (tree?.Pallets == null)
            return Array.Empty<object>();
        return tree.Pallets
            .Where(p => p.Boxes != null && p.Boxes.Any(b => b.Portions != null && b.Portions.Count > 0))
            .Select(p => (object)AggregationPackingListAdapter.ToPallet(p, project))
            .ToList();
    }

    public IReadOnlyList<object> MapBoxes(
        OpenAggregationTreeDto tree,
        Common.Project project)
    {
        if (tree?.Pallets == null)
            return Array.Empty<object>();
        // Boxes from every pallet are flattened into one list; null Boxes counts as none.
        return tree.Pallets
            .SelectMany(p => p.Boxes ?? Enumerable.Empty<AggregationBoxDto>())
            .Where(b => b.Portions != null && b.Portions.Count > 0)
            .Select(b => (object)AggregationPackingListAdapter.ToBox(b, project))
            .ToList();
    }
}
