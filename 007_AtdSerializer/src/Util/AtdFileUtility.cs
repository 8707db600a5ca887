/*
 * Derives an .atd file name and a folder path from the first job, that job's first route and the
 * route's first cable.
 */
using System.IO;
using AtdSerializer.Model;

namespace AtdSerializer.Util
{
    public static class AtdFileUtility
    {
        public static string GenerateFileName(Report report)
        {
            var firstJobRoute = report.Job[0].Route[0];
            var endJoiner = firstJobRoute.End1 + "-" + firstJobRoute.End2;
            var cableId = firstJobRoute.Cable[0].CableID;
            // With End1 A, End2 B and CableID C1 this gives A-B-C1.atd; the folder uses
            // underscores instead, giving A_B_C1 under the job name.
            return endJoiner + "-" + cableId + ".atd";
        }

        public static string GenerateFolderPath(Report report)
        {
            var job = report.Job[0];
            var jobName = job.Name;
            var jobRoute = job.Route[0];
            var end1_End2 = jobRoute.End1 + "_" + jobRoute.End2;
            var cableId = jobRoute.Cable[0].CableID;
            var folderName = end1_End2 + "_" + cableId;
            return Path.Combine(jobName, folderName);
        }

        public static string GenerateFilePath(Report report)
        {
            return Path.Combine(GenerateFolderPath(report), GenerateFileName(report));
        }
    }
}
