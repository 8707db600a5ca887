/*
 * Converts a fiber group to and from a flat, serializer-friendly shape for sync. On the way out
 * the fiber type becomes its id and the test setups become their uids. On the way back the caller
 * supplies the project uid, which this shape does not store. The caller also supplies a lookup of
 * known test setups, against which the stored uids are resolved.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Gemini.Shared.Extensions;

namespace Gemini.Sync
{
	public class JsonFiberGroup
	{
		public string uuid { get; set; }
		public string name { get; set; }
		public Boolean deleted { get; set; }
		public Int64 startFiber { get; set; }
		public Int64 fiberCount { get; set; }
		public string fiberType { get; set; }
		public Int64 lastUpdated { get; set; }

		public string end1Name { get; set; }
		public string end2Name { get; set; }
		public string mpoPolarity { get; set; }
		public long connectionCount { get; set; }
		public long spliceCount { get; set; }

		/// <summary>
		/// Holds only uids; ToFiberGroup needs a matching lookup to turn them back into objects.
		/// </summary>
		public List<string> testSetupIds { get; set; }

		public JsonFiberGroup()
		{
		}

		public JsonFiberGroup(Models.FiberGroup fiberGroup)
		{
			this.uuid = fiberGroup.Uid;
			this.name = fiberGroup.Name;
			this.startFiber = fiberGroup.StartFiber;
			this.fiberCount = fiberGroup.FiberCount;
			this.fiberType = fiberGroup.FiberType.Id;
			this.lastUpdated = fiberGroup.LastUpdated;
			this.end1Name = fiberGroup.End1Name;
			this.end2Name = fiberGroup.End2Name;
			this.mpoPolarity = fiberGroup.MpoPolarity;
			this.connectionCount = fiberGroup.ConnectionCount;
			this.spliceCount = fiberGroup.SpliceCount;
			this.deleted = fiberGroup.Deleted;

			// Select throws ArgumentNullException if the model's TestSetups is null.
			this.testSetupIds = fiberGroup.TestSetups.Select((testSetup) => testSetup.Uid).ToList();
		}

		public Models.FiberGroup ToFiberGroup(string projectUuid, ILookup<string, Models.TestSetup> testSetups)
		{
			Models.FiberGroup fiberGroup = new Models.FiberGroup();

			fiberGroup.Uid = this.uuid;
			fiberGroup.Name = this.name;
			fiberGroup.ProjectUid = projectUuid;
			fiberGroup.LastUpdated = this.lastUpdated;
			fiberGroup.FiberType = Models.Constants.FiberType.ForId(this.fiberType);
			fiberGroup.StartFiber = this.startFiber;
			fiberGroup.FiberCount = this.fiberCount;
			fiberGroup.End1Name = this.end1Name;
			fiberGroup.End2Name = this.end2Name;
			fiberGroup.MpoPolarity = this.mpoPolarity;
			fiberGroup.ConnectionCount = this.connectionCount;
			fiberGroup.SpliceCount = this.spliceCount;
			fiberGroup.Deleted = this.deleted;
			// With no ids, TestSetups keeps whatever value the FiberGroup constructor gives it.
			if (this.testSetupIds != null && this.testSetupIds.Count > 0)
			{
				fiberGroup.TestSetups = 
					this.testSetupIds.Select(
					(uid) => 
					{
						// Uids missing from the lookup become null and OfType then drops them, so
						// the result can be shorter than testSetupIds. Example: ids [a, b, c] with
						// only a and c known give two setups. A uid with several entries uses only
						// the first.
						if (testSetups.Contains(uid))
						{
							return testSetups[uid].First();
						}

						return null;
					}).OfType<Models.TestSetup>().ToList();
			}

			return fiberGroup;
		}

		/// <summary>
		/// Debug dump of every field. A null id list prints a marker, and each setup id goes on its
		/// own indented line.
		/// </summary>
		public override string ToString()
		{
			var testSetupIdString = this.testSetupIds == null ? "NULL!!!" :
				string.Join("\n\t\t", this.testSetupIds.Select((i) => i.ToString()).ToArray());

			var typeAndEnds = $"\t\t{this.GetType()} end1Name:{this.end1Name ?? string.Empty} end2Name:{this.end2Name ?? string.Empty} connectionCount:{this.connectionCount}";
			var otherValues = $" :{this.deleted} fiberCount:{this.fiberCount} fiberType:{this.fiberType} lastUpdated:{this.lastUpdated} mpoPolarity:{this.mpoPolarity}";
			var names = $" name:{this.name} spliceCount:{this.spliceCount} " +
						$"startFiber:{this.startFiber} testSetupIdString:{testSetupIdString} uuid:{this.uuid}";

			return typeAndEnds + otherValues + names;
		}
	}
}
