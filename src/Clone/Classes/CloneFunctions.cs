/*
 * Copies a report or a single field inside one database transaction. CloneReport first clones
 * every field of the report through ProcessCloneField, collecting a map from each source field id
 * to the id of its clone. It then creates the renamed report, re-creates each field's display
 * config against the cloned field ids, and copies the report's timespans, re-pointing the default
 * timespan. CloneField runs the same field clone for one field and returns the clone. Both methods
 * use the injected SqlDataAccess transaction, so the cloned fields and the report rows are
 * committed together.
 */
using DataAccess.Fields;
using DataAccess.Fields.Model;
using DataAccess.Reports;
using DataAccess.Reports.Model;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using DataAccess.NamingConvention;
using DataAccess.Clone.Model;

namespace DataAccess.Clone.Classes
{
    public partial class CloneFunctions : ICloneFunctions
    {
        /// <summary>
        /// Database access whose transaction is opened, committed and rolled back by the public
        /// methods here.
        /// </summary>
        private readonly SqlDataAccess _db;
        private readonly IFieldFunctions _fieldFunctions;
        private readonly IReportFunctions _reportFunctions;

        private readonly IReportTimespanFunctions _reportTimespanFunctions;
        private readonly INamingConventionService _namingConventionService;


        public CloneFunctions(SqlDataAccess db, IFieldFunctions fieldFunctions, IReportFunctions reportFunctions, IReportTimespanFunctions reportTimespanFunctions, INamingConventionService namingConventionService)
        {
            _db = db;
            _fieldFunctions = fieldFunctions;
            _reportFunctions = reportFunctions;
            _reportTimespanFunctions = reportTimespanFunctions;
            _namingConventionService = namingConventionService;
        }

        /// <summary>
        /// Returns the new report as read back from the database. On any exception, the transaction
        /// is rolled back, the exception is written to the console and then rethrown, so the caller
        /// still sees the original error.
        /// </summary>
        public async Task<ReportModel> CloneReport(int reportId, CloneOptions options)
        {
            try
            {
                // Joins a transaction already open on _db or starts one, so the field clones,
                // report row, configs and timespans are committed or rolled back together.
                _db.BeginOrUseTransaction();


                // fetch all fields in the report to clone
                List<FieldModel> reportFields = await _fieldFunctions.GetFieldsByReportId(reportId);

                // lists of fields which require references all fields
                Dictionary<int, int> fieldReferences = new Dictionary<int, int>();

                // clone field recursively
                foreach (var reportfield in reportFields)
                {
                    // fieldReferences is shared across all fields of the report, so a field used
                    // by several fields, or already cloned as a row or member of one, is cloned
                    // only once.
                    if (!fieldReferences.ContainsKey(reportfield.Id))
                    {
                        // Each top-level call gets its own empty typeZeroSolved dictionary, while
                        // the id map is shared across all of them.
                        await ProcessCloneField(reportfield.Id, fieldReferences, new Dictionary<int, List<int>>(), options);
                    }
                }

                // fetch report
                ReportModel Report = await _reportFunctions.GetReportById(reportId);


                // With no options or no replacements, the name is kept as it was read.
                if (options?.Replacements != null)
                {
                    Report.Name = options.SearchAndReplace(Report.Name);
                }

                // The check runs on the name after any replacements. If a report with that name
                // already exists, the naming service appends its default copied suffix.
                if(await _reportFunctions.CheckIfReportNameExists(Report.Name))
                {
                    Report.Name = _namingConventionService.AddDefaultCopiedSuffix(Report.Name);
                }


                // clone report
                int NewReportId = await _reportFunctions.CreateReportAsync(Report);

                // add report configs
                foreach (var reportfield in reportFields)
                {
                    // Every report field must have a clone id by now. A missing one rolls back the
                    // whole clone.
                    if (fieldReferences.ContainsKey(reportfield.Id))
                    {
                        // add report config
                        if (reportfield.Config != null)
                        {
                            // The config keeps the source field's index and styling but points at
                            // the cloned field id from fieldReferences. Fields without a config
                            // are still cloned but get no config row.
                            await _reportFunctions.CreateReportFieldConfig(reportfield.Config.Index, NewReportId, fieldReferences[reportfield.Id], reportfield.Config.Color, reportfield.Config.Bold, reportfield.Config.Cursive, reportfield.Config.Underlined, reportfield.Config.BgColor);
                        }
                    }
                    else
                    {
                        _db.Rollback();
                        throw new Exception($"Es kam zu einem Fehler bei der Ermittlung eines Feldes {reportfield.Name} mit der Id {reportfield.Id}.");
                    }
                }

                // clone report timespans
                List<ReportTimespan> reportTimespans = await _reportFunctions.GetTimespansByReportId(reportId);
                // Each timespan of the source report is re-created under NewReportId, after any
                // search and replace on its name.
                foreach (var originalTimespan in reportTimespans)
                {
                    //create the timespan
                    if(options?.Replacements != null)
                    {
                        originalTimespan.Name = options.SearchAndReplace(originalTimespan.Name);
                    }

                    int timespanId = await _reportTimespanFunctions.CreateReportTimespan(originalTimespan.Name, NewReportId, originalTimespan.FixedTimespan, originalTimespan.VariableTimespan, originalTimespan.FixedStartdate, originalTimespan.FixedEnddate);

                    // The default is matched by the source timespan id. For example, if the source
                    // default is timespan 7, the copy's default becomes the id that
                    // CreateReportTimespan returned for timespan 7.
                    if (Report.IdOfDefaultTimespan == originalTimespan.Id)
                    {
                        await _reportFunctions.UpdateReportsDefaultTimespanAsync(NewReportId, timespanId);
                    }
                }

                _db.Commit();

                // Reads the report back after the commit, so the caller gets it as stored.
                return await _reportFunctions.GetReportById(NewReportId);
            }
            catch (Exception ex)
            {
                _db.Rollback();
                Console.WriteLine(ex);
                throw;
            }
        }

        /// <summary>
        /// Clones one field, along with whatever ProcessCloneField pulls in with it, and returns
        /// the clone read back after the commit. The catch only logs and rethrows; it issues no
        /// rollback.
        /// </summary>
        public async Task<FieldModel> CloneField(int fieldId, CloneOptions options)
        {
            try
            {
                _db.BeginOrUseTransaction();

                // lists of fields which require references all fields
                Dictionary<int, int> references = new Dictionary<int, int>();


                // clone field recursively
                await ProcessCloneField(fieldId, references, new Dictionary<int, List<int>>(), options);



                _db.Commit();

                // references now maps the source id to the id of its clone.
                return await _fieldFunctions.GetFieldById(references[fieldId]);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
        }


        /// <summary>
        /// Wrapper around the four-argument private CloneField overload. references maps source
        /// field ids to clone ids and is filled as fields are cloned; typeZeroSolved and options
        /// are passed through unchanged.
        /// </summary>
        private async Task ProcessCloneField(int fieldId, Dictionary<int, int> references, Dictionary<int, List<int>> typeZeroSolved, CloneOptions? options)
        {
            await CloneField(fieldId, references, typeZeroSolved, options);
        }
    }
}
