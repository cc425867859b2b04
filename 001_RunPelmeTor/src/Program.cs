/*
 * Runs as a Windows service, or as a console program when started interactively, that loads a
 * scheduling project and then reacts to a single watched CSV event file. Each time the file exists
 * at start-up, or is created or changed later, its rows become work period exceptions on the
 * model's resources. The plan and its risk analysis then run, resource usage with risk
 * probabilities is exported to XML, and the project may be saved. All state lives in static fields
 * that OnStart fills, so the watcher handlers rely on OnStart having run first. Progress and
 * errors are appended as timestamped lines to a status file instead of being thrown.
 */
using GalteZa;
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.IO;
using System.Data;
using System.Linq;
using System.Configuration.Install;

namespace RunPelmeTor 
{
    class Program : ServiceBase
    {

        /// <summary>
        /// Project loaded in OnStart and shared by the watcher handlers and saveProject; if loading
        /// fails it stays null, and later runs fail inside the handlers' try blocks and are only
        /// logged.
        /// </summary>
        private static IDravoTra _dravoTra;
        private static string _eventPathAndFile;
        private static string _projectPathAndFile;
        /// <summary>
        /// Kept in a static field so the watcher outlives OnStart and keeps raising events.
        /// </summary>
        private static FileSystemWatcher _watcher;

        /// <summary>
        /// Environment.UserInteractive is false under the service control manager, so the same
        /// executable can be installed as a service or debugged from a console.
        /// </summary>
        private static void Main(string[] args)
        {
            //Check if console application or service
            if (!Environment.UserInteractive)
            {
                // startup as service
                using (Program service = new Program())
                {
                    ServiceBase.Run(service);
                }
            }
            else
            {
                // startup as console app
                using (Program service = new Program())
                {
                    //Start Dorvetec
                    service.OnStart(args);
                    // Only a line that is exactly "q" ends the loop; any other line is read and
                    // ignored.
                    Console.WriteLine("Hit any key to stop...");
                    while (Console.ReadLine() != "q") ;

                    // Called directly because no service controller is present to stop the
                    // instance in console mode.
                    service.OnStop();
                }
            }
        }

        /// <summary>
        /// Loading or first-run failures are logged and swallowed, so the watcher is still set up
        /// and the service still reports as started.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            ShutdownHost();

            // Set before LoadProject so the factory can find its extensions beside the executable.
            DravoTraFactory.SetExtensionsPath(AppDomain.CurrentDomain.BaseDirectory);
            _projectPathAndFile = RunPelmeTor.Properties.Settings.Default.DorvetecModel;
            string[] warnings;
            try
            {
                _eventPathAndFile = RunPelmeTor.Properties.Settings.Default.EventFile;

                // Caught below, which leaves _dravoTra null.
                if(!File.Exists(_projectPathAndFile)) throw new Exception("Project Not Found : " + _projectPathAndFile);

                _dravoTra = DravoTraFactory.LoadProject(_projectPathAndFile, out warnings);

                // Handles an event file that was written while the service was not running.
                runScheduleExportResultsAndSaveProject();
                // This save happens regardless of the SaveProject setting, unlike the saves inside
                // the run routine.
                saveProject();

            }catch(Exception e)
            {
                logStatus(e.Message);
            }


             // Create a new FileSystemWatcher and set its properties.
            var watcher = _watcher = new FileSystemWatcher();
            // The static field keeps the watcher alive. The event file setting must include a
            // directory.
            watcher.Path = Path.GetDirectoryName(_eventPathAndFile);

            // Only watch the event file.
            watcher.Filter = Path.GetFileName(_eventPathAndFile);

            // Add event handlers.
            watcher.Created += new FileSystemEventHandler(watcher_Created);
            // Created and Changed share one routine. A failed read returns before the file is
            // deleted, so a later event can retry it. Once a run has deleted the file, further
            // events find nothing and do nothing.
            watcher.Changed += new FileSystemEventHandler(watcher_Changed);

            // Begin watching.
            watcher.EnableRaisingEvents = true;

            base.OnStart(args);
        }

        private void ShutdownHost()
        {
        }

        protected override void OnStop()
        {
            ShutdownHost();
            base.OnStop();
        }

        /// <summary>
        /// Exceptions are logged here so they do not escape on the watcher's event thread.
        /// </summary>
        private static void watcher_Changed(object sender, FileSystemEventArgs e)
        {
             try
            {
                runScheduleExportResultsAndSaveProject();
                
            }catch(Exception ex)
            {
                logStatus(ex.Message);
            }
        }

        /// <summary>
        /// Same handling as watcher_Changed, for a newly created event file.
        /// </summary>
        private static void watcher_Created(object sender, FileSystemEventArgs e)
        {
            try
            {
                runScheduleExportResultsAndSaveProject();

            }catch(Exception ex)
            {
                logStatus(ex.Message);
            }
        }

        /// <summary>
        /// Order: read the event file, delete it, find the model, optionally clear the status file,
        /// import exceptions, save, run the plan, run risk analysis, export, save. It does nothing
        /// when the event file is absent.
        /// </summary>
        private static void runScheduleExportResultsAndSaveProject()
        {
           if(File.Exists(_eventPathAndFile)) 
           {
                DataTable table = new DataTable();

                try
                {
                    table = ReadCsvFileIntoDataTable(_eventPathAndFile);
                }
                catch(Exception e)
                {
                    logStatus("Exception Reading Event File "+e.Message);
                    // Returning before the delete leaves the event file in place for the next
                    // watcher event to retry.
                    return;
                }

                //Delete Event File
                File.Delete(_eventPathAndFile);

               //Get Model From Project
               IModel model = _dravoTra.Models["Model"];
               // The event file is already deleted at this point, so its contents are lost when
               // the model is missing.
               if(model==null)
               {
                   logStatus("Model Not Found In Project");
               }else
               {
                   if(RunPelmeTor.Properties.Settings.Default.DeleteStatusBeforeEachRun)
                   {
                       // Clears the status file at the start of the run, so it then holds only
                       // this run's messages.
                       DeleteStatus();
                   }
                   

                   if(table!=null)
                   {
                        logStatus("Reading Resource Exceptions");
                        try
                        {
                             // An import failure is logged but does not stop the plan from running
                             // on whatever rows were already written.
                             importDowntime(model, table);

                        }catch(Exception e)
                        {
                            logStatus("Exception Reading ResourceExceptions "+e.Message);
                        }

                        if(RunPelmeTor.Properties.Settings.Default.SaveProject) 
                        {
                            logStatus("Save Project Prior To Run Plan");
                            saveProject();
                        }

                   }

                   //Run
                   logStatus("Starting Plan");              
                   // The plan runs even when the import failed or the event table had no rows.
                   model.Plan.RunPlan();

                   //Analyze Run
                   logStatus("Plan Finished...Starting Analyze Risk");              
                   model.Plan.RunRiskAnalysis();

                   //Export
                   logStatus("Analyze Risk Finished...Export Schedule");              
                   // exportSchedule swallows its own errors, so the save below still runs after a
                   // failed export.
                   exportSchedule(model);

                   //Save Schedule
                 if(RunPelmeTor.Properties.Settings.Default.SaveProject)
                 {
                logStatus("Save Project After Schedule Run");
                     saveProject();
                 }
               }
           }
        }

        /// <summary>
        /// For each row of the model's Resources table, finds the facility object named in its
        /// ResourceName property and rebuilds its WorkPeriodExceptions rows from the CSV rows whose
        /// first field equals that object's name. Resources with no matching CSV row end up with
        /// their exceptions cleared. Returns the number of rows added, which the caller ignores.
        /// </summary>
        private static int importDowntime(IModel model, DataTable exceptionsTable)
        {
            int count =0;

            ITable sequencedMachinesTable = model.Tables["Resources"];
            // Thrown to runScheduleExportResultsAndSaveProject, which logs it and continues with
            // the plan run.
            if(sequencedMachinesTable==null)  throw new Exception("Resources table does not exist in model");

            //Go through resources Table and get ResourceName
            foreach(IRow resourceRow in sequencedMachinesTable.Rows)
            {
                //Get Facility Object From Row
                IIntelligentObject resourceObject = model.Facility.IntelligentObjects[resourceRow.Properties["ResourceName"].Value];

                // Resource rows whose name matches no facility object are skipped silently.
                if(resourceObject==null) continue;

                 foreach(IProperty p in resourceObject.Properties)
                 {
                    if(p.Name=="WorkPeriodExceptions")
                    {
                        IRepeatingProperty rep = p as IRepeatingProperty;
                        if(rep!=null)
                        {
                            //Clear Optimization Rows
                            rep.Rows.Clear();

                            foreach(DataRow dr in exceptionsTable.Rows)
                            {
                                // Ordinal, case-sensitive match: a CSV first field of "m1" does
                                // not match an object named "M1".
                                if(resourceObject.ObjectName==dr[0].ToString())
                                {
                                    IRow newRow = rep.Rows.Create();
                                    // Convert.ToDateTime parses with the current culture; a field
                                    // that does not parse throws. This stops the import, leaves
                                    // the rows added so far, and leaves this resource's exceptions
                                    // already cleared.
                                    newRow.Properties[0].Value = Convert.ToDateTime(dr[1]).ToString();  // StartTime
                                    newRow.Properties[1].Value =Convert.ToDateTime(dr[2]).ToString();  // EndTime
                                                // Index 5: type, value and cost multiplier stand
                                                // between the end time and the description.
                                                newRow.Properties[5].Value =dr[3].ToString();  // Description
                                    
                                // Counts each added row across all resources.
                                count++;

                                }
                              }
                            }
                        }

                    }
                }
            return count;
        }

        /// <summary>
        /// Treats the first line as column headers and every later line as a data row, splitting on
        /// commas with no quote handling. A data line with more fields than headers throws on the
        /// extra index. A line with fewer fields leaves the remaining columns empty. Repeated
        /// header names make Columns.Add throw.
        /// </summary>
        public static DataTable ReadCsvFileIntoDataTable(string fileNameAndPath)
        {
            DataTable dt = new DataTable();
            string line;

            using(StreamReader sr = new StreamReader(fileNameAndPath))
            {
                // ReadToEnd consumes the whole stream, so this body runs once.
                while(!sr.EndOfStream)
                {
                         line = sr.ReadToEnd().ToString();//read full file text  

                         string[] rows = line.Split('\n');//split full file text into rows  

                         // Splitting on '\n' leaves a trailing empty piece when the file ends with
                         // a newline, so stopping one short skips it only in that case. Lines
                         // ending in "\r\n" keep the '\r' in the last field.
                         for (int i = 0; i < rows.Count() - (rows.Last().Length == 0 ? 1 : 0); i++)
                         {
                             // An empty line in the middle of the file still becomes a data row,
                             // with one empty first field.
                             string[] rowValues = rows[i].Split(',');
                             {
                                 if (i == 0)
                                 {
                                     for (int j = 0; j < rowValues.Count(); j++)
                                     {
                                         dt.Columns.Add(rowValues[j]);
                                     }
                                 }
                                 else
                                 {

                                     DataRow dr = dt.NewRow();
                                     for (int k = 0; k < rowValues.Count(); k++)
                                     {
                                         // Values stay strings; importDowntime converts the date
                                         // columns later.
                                         dr[k] = rowValues[k].ToString();
                                     }
                                     dt.Rows.Add(dr);

                                 }//if-else()  
                             }//for  
                         }//for  
                } 
                } //Using sr
            return dt;
        }

        /// <summary>
        /// Replaces the export file with an XML dump of a DataSet holding one table,
        /// ResourceUsageLog. Any failure, including a failed delete, is swallowed without a status
        /// message.
        /// </summary>
        private static void exportSchedule(IModel model)
        {
            try
            {
                //Delete Export Schedule File

                if (File.Exists(RunPelmeTor.Properties.Settings.Default.ExportScheduleFile))
                {
                    // Deleting first means a failed write leaves no export file rather than the
                    // previous run's file.
                    File.Delete(RunPelmeTor.Properties.Settings.Default.ExportScheduleFile);
                }

                DataSet ds = new DataSet();

                // Called after RunPlan and RunRiskAnalysis, whose results fill the usage log and
                // target results.
                DataTable table = ConvertResourceUsageLogAndTargetResultToDataTable(model);
                table.TableName = "ResourceUsageLog";
                ds.Tables.Add(table);

                ds.WriteXml(RunPelmeTor.Properties.Settings.Default.ExportScheduleFile);
            }
            catch { }

        }

        /// <summary>
        /// Errors reported by SaveProject are discarded; the only sign of failure is an exception,
        /// if one is thrown.
        /// </summary>
        private static void saveProject()
        {
            string[] errors;
            DravoTraFactory.SaveProject(_dravoTra, _projectPathAndFile, out errors);
        }

        /// <summary>
        /// Appends a line unless clear is true, in which case the file is overwritten. The
        /// timestamp prefix is added before truncation, so it counts toward the 32000-character
        /// limit. Write failures are swallowed, so logging never throws.
        /// </summary>
        private static void logStatus(string msg, bool clear)
        {
            try
            {
                using(StreamWriter sw = new StreamWriter(RunPelmeTor.Properties.Settings.Default.StatusFile, !clear))
                {
                    msg = DateTime.Now.ToString()+"-"+msg;

                    if(msg.Length>32000) msg = msg.Substring(0,32000);  //String must be 32k or less or writing will fail

                    sw.WriteLine(msg);
                }

      
            }catch{}
        }
        /// <summary>
        /// Every call site in this class uses this append form.
        /// </summary>
        private static void logStatus(string msg)
        {
            logStatus(msg, false);
        }
        /// <summary>
        /// Errors are swallowed, so a locked status file just keeps its old contents.
        /// </summary>
        private static void DeleteStatus()
        {
            try
            {
                if (File.Exists(RunPelmeTor.Properties.Settings.Default.StatusFile))
                {
                    File.Delete(RunPelmeTor.Properties.Settings.Default.StatusFile);
                }
            }
            catch { }
        }
        /// <summary>
        /// Builds one row per resource usage record: owner name, risk probability, resource name,
        /// start and end time. The probability comes from the first target result whose Owner
        /// equals the record's OwnerId, found by a linear scan, so the cost grows with records
        /// times targets. Without a match the field is empty.
        /// </summary>
        private static DataTable ConvertResourceUsageLogAndTargetResultToDataTable(IModel model)
        {
            List<string[]> rows = new List<string[]>();
            

            //Add Column Headers
            List<string> headerValues = new List<string>();

            headerValues.Add("OwnerName");
            headerValues.Add("Probability");
            headerValues.Add("ResourceName");
            headerValues.Add("StartTime");
            headerValues.Add("EndTime");

            rows.Add(headerValues.ToArray());

            foreach(IResourceUsageRecord record in model.Plan.ResourceUsageLog)
            {
                List<string> rowValues = new List<string>();

            
                // Added without a null check, unlike ResourceName below.
                rowValues.Add(record.OwnerName);   // OwnerName 

                string probability="";
                bool probabilityFound = false;

                //Go through target Results to find the matching ownerId
                if(record.OwnerId!=null)
                {
                    foreach(ITargetResult target in model.Plan.TargetResults)
                    {
                        if(target.Owner == record.OwnerId)
                        {
                            probability = target.RiskWithinBoundsProbability.ToString();
                            probabilityFound=true;
                            break;
                        }
                    }
                }
                if(!probabilityFound) probability="";

                rowValues.Add(probability);    // Probability

                if(record.ResourceName!=null)
                     rowValues.Add(record.ResourceName);        //ResourceName
                    else rowValues.Add("");

                // The "s" format gives the sortable pattern yyyy-MM-ddTHH:mm:ss, with no time
                // zone.
                if(record.StartTime!=null)
                    rowValues.Add(record.StartTime.ToString("s")); // StartTime

                else  rowValues.Add("");


                if(record.EndTime!=null)
                    rowValues.Add(record.EndTime.ToString("s")); // EndTime

                else  rowValues.Add("");

                


                rows.Add(rowValues.ToArray());
            }

            //*********************************
            //Convert List<String> to DataTable
            //*********************************

            DataTable table = new DataTable();

            //add columns
            int counter = 0;

            foreach (string[] s in rows)
            {
                if (s.Length > counter)
                {
                    counter = s.Length;
                }
            }
            // Every row here has five values, so counter is 5 and the header row supplies all five
            // column names.
            for (int j = 0; j < counter; j++)
            {
                //add generic columns, you can change this to your specific columns
                string[] x = rows[0];
                table.Columns.Add(x[j]);
            }

            if (rows.Count > 0)
            {
                //remove first row since it contains our column names
                rows.RemoveAt(0);
            }

            //add each row
            foreach (string[] t in rows)
            {
                // Each string array fills the columns in order, matching the header order above.
                table.Rows.Add(t);
            }

            return table;

        }

        /// <summary>
        /// Flattens a model table into a DataTable whose columns are the property columns followed
        /// by the state columns. Each row's property values are read by column name. State values
        /// come from the StateRows entry at the same position as the row, via rowCount - 1, so rows
        /// and state rows are taken to be in matching order.
        /// </summary>
        private static DataTable ConvertTableToDataTable(ITable table)
        {
            
            List<string[]> rows = new List<string[]>();
            int rowCount = 0;
 
            //Add Column Headers
            List<string> headerValues = new List<string>();
            List<string> propertyNames = new List<string>();
            List<string> stateNames = new List<string>();

         
            //Add Columns
             //Add Property Names
            foreach (ITableColumn column in table.Columns)
            {
                headerValues.Add(column.Name);
                propertyNames.Add(column.Name);
            }

            //Add State Names
            foreach (ITableStateColumn stateColumn in table.StateColumns)
            {
                headerValues.Add(stateColumn.Name);
                stateNames.Add(stateColumn.Name);
            }
            rows.Add(headerValues.ToArray());

            //Get Rows
            foreach(IRow row in table.Rows)
            {
                  rowCount++;
                  List<string> rowValues = new List<string>();

                //Property Column
                    foreach(string propertyName in propertyNames)
                    {
                         if(row.Properties[propertyName.ToString()].Value!=null)
                                rowValues.Add(row.Properties[propertyName.ToString()].Value);
                         else rowValues.Add("");

                    }

                    //State Column
                    foreach(string stateName in stateNames)
                    {
                        // PlanValue is an object, so it is converted with ToString; null becomes
                        // an empty string.
                        if(table.StateRows[rowCount-1].StateValues[stateName.ToString()].PlanValue!=null)
                                rowValues.Add(table.StateRows[rowCount-1].StateValues[stateName.ToString()].PlanValue.ToString());  //PlanValue is an Object type
                        else rowValues.Add("");

                    }

                rows.Add(rowValues.ToArray());
            }


                //*********************************
                //Convert List<String> to DataTable
                //*********************************
        
            DataTable dt = new DataTable();
 
            //add columns
            int counter = 0;

            foreach (string[] s in rows)
            {
                if (s.Length > counter)
                {
                    counter = s.Length;
                }
            }
            for (int j = 0; j < counter; j++)
            {
                //add generic columns, you can change this to your specific columns
                string[] x = rows[0];
                dt.Columns.Add(x[j]);
            }

            if (rows.Count > 0)
            {
                //remove first row since it contains our column names
                rows.RemoveAt(0);
            }

            //add each row
            foreach (string[] t in rows)
            {
                dt.Rows.Add(t);
            }

            return dt;

        }

    }




    //*****************************
    //Method for Running As Service
    //*****************************

  [System.ComponentModel.RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        /// <summary>
        /// Read by installutil through the RunInstaller attribute to register the service.
        /// </summary>
        private ServiceProcessInstaller process;
        private ServiceInstaller service;

        public ProjectInstaller()
        {
            process = new ServiceProcessInstaller();
            // The service runs under the LocalSystem account, which has wide rights on the local
            // machine.
            process.Account = ServiceAccount.LocalSystem;
            service = new ServiceInstaller();
            // Must match the name the service is installed and controlled under.
            service.ServiceName = "RunPelmeTor";
            service.Description = "This Service Will Import Data, Run Schedule, Export Schedule and Save Dorvetec Scheduled Based On The Creation Of A File";
            Installers.Add(process);
            Installers.Add(service);
        }


    }

}
