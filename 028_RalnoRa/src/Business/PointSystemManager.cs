/*
 * Turns the globally stored points configurations into working evaluators and adds up the points
 * they award for a transaction document. On construction, and each time the settings raise
 * ConfigListChanged, CheckConfigList rebuilds OrderedConfigs and Evaluators from the active,
 * in-date configs. Each evaluator comes either from compiling the config's expression text at run
 * time or from a precompiled object or type. GetPoints then runs the evaluators in Order and
 * applies each config's decimal and cumulative settings.
 */
using System;
using System.CodeDom.Compiler;
using System.Reflection;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    public class PointSystemManager
    {
        /// <summary>
        /// Holds the expression text of the config compiled most recently; each EvaluateExpression
        /// call overwrites it.
        /// </summary>
        private string EditableBody = "";
        private List<PointsConfig> OrderedConfigs;
        /// <summary>
        /// Keyed by config object reference, because PointsConfig does not override equality.
        /// </summary>
        Dictionary<PointsConfig, IDocumentToPointsAdapter> Evaluators = new Dictionary<PointsConfig, IDocumentToPointsAdapter>();

        public PointSystemManager()
        {
            // Subscribing here means later changes to the global config list rebuild this
            // manager's evaluators automatically.
            GlobalVars.GlobalPointSystemSettings.ConfigListChanged += GlobalPointSystemSettings_ConfigListChanged;
             CheckConfigList();
        }

        public void CheckConfigList()
        {
            // Both collections are rebuilt from nothing, so configs that were removed or have
            // expired lose their evaluators.
            OrderedConfigs = new List<PointsConfig>();
            Evaluators.Clear();
            foreach (var item in GlobalVars.GlobalPointSystemSettings.ConfigList)
            {
                // Both date bounds are inclusive.
                if (item.Active && item.StartDate <= DateTime.Now && item.EndDate >= DateTime.Now)
                {
                    IDocumentToPointsAdapter evaluatorClass = null;
                    if (!item.IsPreCompiled)
                    {
                        var cr = item.Criteria;
                        evaluatorClass = this.EvaluateExpression(cr);
                    }
                    else
                    {
                        try
                        {
                            // A criteria object that is itself an evaluator is used as it is;
                            // otherwise PreCompiledType is resolved by name and created with its
                            // parameterless constructor.
                            if (item.Criteria is IDocumentToPointsAdapter)
                            {
                                evaluatorClass = item.Criteria as IDocumentToPointsAdapter;

                            }
                            else
                            {
                                evaluatorClass = (IDocumentToPointsAdapter)Activator.CreateInstance(Type.GetType(item.PreCompiledType));
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }

                    // Any failure above, including a type name that does not resolve, leaves
                    // evaluatorClass null, so the config is left out of both collections.
                    if (evaluatorClass != null)
                    {
                        // If the same config object appears twice in ConfigList, this Add throws
                        // because the key already exists.
                        Evaluators.Add(item, evaluatorClass);
                        OrderedConfigs.Add(item);
                    }
                }
            }
            // OrderBy is stable, so configs with the same Order value keep their ConfigList
            // sequence.
            OrderedConfigs = OrderedConfigs.OrderBy(x => x.Order).ToList();
        }

        void GlobalPointSystemSettings_ConfigListChanged(object sender, EventArgs e)
        {
            CheckConfigList();
        }

        private IDocumentToPointsAdapter EvaluateExpression(IPointsCriteria criteria)
        {
            this.EditableBody = criteria.GetExpression();

            // The expression becomes the body of CalculatePointsFor in the generated class, so it
            // can read Document and Params and must set TotalPoints; for example, a body of
            // TotalPoints = 5; makes GetPoints return 5.
            string bankCode = ClassHeader + this.EditableBody + ClassFooter;

            try
            {
                Assembly assembly = null;
                IDocumentToPointsAdapter evaluatorClass = null;
                assembly = CompileSource(bankCode);

                // The generated source declares a single class, so its first type is taken as the
                // evaluator.
                Type type = assembly.GetTypes()[0];
                Type interfaceType = type.GetInterface("RalnoRa.Business.IDocumentToPointsAdapter");
                if (interfaceType != null)
                {
                    evaluatorClass = (IDocumentToPointsAdapter)assembly.CreateInstance(type.FullName);
                    return evaluatorClass;
                }
                else
                {
                    throw new InvalidOperationException("Class must implement RalnoRa.Business.IDocumentToPointsAdapter");
                }



            }
            catch (Exception ex)
            {
                // Compile errors and a failed interface check both end here: the message is logged
                // and null is returned, which CheckConfigList treats as a skipped config.
                Log.Write(ex.Message);
            }
            return null;
        }

     
        public decimal GetPoints(ItemTransactionDocument document)
        {
            decimal totalPoints = 0;
            foreach (var item in OrderedConfigs)
            {
                IDocumentToPointsAdapter eval = Evaluators[item];
                var rule = item.Criteria;
                if (eval != null)
                {
                    // A generated evaluator keeps its TotalPoints field from one document to the
                    // next, so the result carries over unless the expression assigns it rather
                    // than adding to it.
                    eval.CalculatePointsFor(document, rule.GetParams());
                    decimal points = eval.GetPoints();
                    if (!item.AllowDecimalPoints)
                    {
                        // Truncate rounds toward zero: 7.9 becomes 7 and -2.5 becomes -2.
                        points = Math.Truncate(points);
                    }
                    totalPoints += points;
                    // The first non-cumulative config to award a positive amount ends the loop.
                    // For example, configs giving 3 (cumulative) and then 5 (non-cumulative)
                    // return 8, and later configs are not evaluated. Zero or negative results
                    // never stop the loop.
                    if (points > 0 && !item.Cumulative)
                    {
                        break;
                    }
                }
            }
            return totalPoints;
        }

        public Boolean HasPointsConfig()
        {
            //no active/running configurations
            if (OrderedConfigs != null && OrderedConfigs.Count > 0)
            {
                return true;
            }            

            return false;
        }

        /// <summary>
        /// Compiles the source against System.dll and one product assembly. Compile errors are
        /// joined into a single message giving each error's number, text and line, and any failure
        /// is thrown as InvalidOperationException.
        /// </summary>
        private Assembly CompileSource(String sourceCode)
        {
            CodeDomProvider cdp = new Microsoft.CSharp.CSharpCodeProvider();

            CompilerParameters cp = new CompilerParameters();

            cp.ReferencedAssemblies.Add("System.dll");
            if (SolroMex.DefaultXDProg == License.XDProg.RestaurationNet)
            {
                cp.ReferencedAssemblies.Add("RalnoRa.NET.dll");
            }
            else
            {
                cp.ReferencedAssemblies.Add("RalnoRa.dll");
            }

            cp.GenerateExecutable = false;

            try
            {
                CompilerResults cr = cdp.CompileAssemblyFromSource(cp, new String[] { sourceCode });
                if (cr.Errors.HasErrors)
                {
                    StringBuilder errNum = new StringBuilder();
                    foreach (CompilerError ce in cr.Errors)
                        errNum.AppendLine("Error (" + ce.ErrorNumber + "): " + ce.ErrorText.Replace('\r', ' ') + " at line " + ce.Line);
                    throw new InvalidOperationException(errNum.ToString());
                }
                return cr.CompiledAssembly;
            }
            catch (Exception ex)
            {
                // This also catches the error-list exception thrown above, so its text arrives
                // wrapped after the Unknown error prefix.
                throw new InvalidOperationException("Unknown error: " + ex);
            }
        }

        #region Class To Evaluate

        /// <summary>
        /// Opens a class that implements IDocumentToPointsAdapter and leaves the body of
        /// CalculatePointsFor open for the expression; ClassFooter closes it and adds a GetPoints
        /// that returns TotalPoints.
        /// </summary>
        const string ClassHeader = @"
				using System;
				using RalnoRa.Entities;
				using RalnoRa.Business;
				using RalnoRa.Data;
				using RalnoRa.Utils;
				using System.Collections.Generic;
				namespace RalnoRa
                {
					class Foo : IDocumentToPointsAdapter
					{
						decimal TotalPoints = 0;
						public void CalculatePointsFor(ItemTransactionDocument Document, object[] Params)
						{";

        const string ClassFooter = @"	}

						public decimal GetPoints()
						{
							return TotalPoints;

						}
					}
                }";
        #endregion

    }
}
