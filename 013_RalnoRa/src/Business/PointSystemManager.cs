/*
 * Turns the globally configured point rules into evaluators and adds up loyalty points for an
 * ItemTransactionDocument. CheckConfigList keeps the rules that are active and inside their date
 * range at call time. For each one it builds an IDocumentToPointsAdapter: it compiles the rule's
 * expression into a generated class, reuses a precompiled criteria object, or instantiates a type
 * by name. The kept rules are sorted by Order. The list is rebuilt whenever the global settings
 * raise ConfigListChanged. GetPoints then runs the evaluators in that order, and a non-cumulative
 * rule that scores ends the sum.
 */
using System;
using System.Collections.Generic;
using System.Data;

using RalnoRa.Data;
using RalnoRa.Utils;
using RalnoRa.Entities;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using System.Linq;
using System.Text;
namespace RalnoRa.Business
{
    public class PointSystemManager
    {

        private List<PointsConfig> OrderedConfigs;
        string EditableBody = "";
        Dictionary<PointsConfig, IDocumentToPointsAdapter> Evaluators = new Dictionary<PointsConfig, IDocumentToPointsAdapter>();

        /// <summary>
        /// Generated source is ClassHeader + expression + ClassFooter. The expression becomes the
        /// body of CalculatePointsFor. It can read Document and Params and must set TotalPoints;
        /// for example, "TotalPoints = 5;" makes GetPoints return 5.
        /// </summary>
        private const string ClassHeader = @"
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
										{
											TotalPoints = 0;";
        private const string ClassFooter =
@"	}

										public decimal GetPoints()
										{
											return TotalPoints;

										}
									}
                                }";

        /// <summary>
        /// When GlobalPointSystemSettings is null, nothing is built and OrderedConfigs stays null,
        /// which HasPointsConfig reports as false.
        /// </summary>
        public PointSystemManager()
        { 
            if (GlobalVars.GlobalPointSystemSettings != null)
            {
                
                GlobalVars.GlobalPointSystemSettings.ConfigListChanged +=
                new EventHandler<EventArgs>(GlobalPointSystemSettings_ConfigListChanged);
                CheckConfigList();
            }
        }

        public void CheckConfigList()
        {
            OrderedConfigs = new List<PointsConfig>();
            Evaluators = new Dictionary<PointsConfig, IDocumentToPointsAdapter>();
            foreach (PointsConfig config in GlobalVars.GlobalPointSystemSettings.ConfigList)
            {
                // DateTime.Now is read only while building. A rule whose window opens or closes
                // later is not picked up or dropped until the next rebuild.
                if (config.Active && config.StartDate <= DateTime.Now && config.EndDate >= DateTime.Now)
                {
                    IDocumentToPointsAdapter evaluator = null;
                    if (config.IsPreCompiled == false)
                    {
                        IPointsCriteria criteria = (IPointsCriteria)config.Criteria;
                        evaluator = EvaluateExpression(criteria);
                    }
                    else
                    {
                        // Any failure here, such as an unknown type name, is swallowed, and the
                        // rule is simply left out.
                        try
                        {
                            if (config.Criteria as IDocumentToPointsAdapter != null)
                            {
                                evaluator = config.Criteria as IDocumentToPointsAdapter;
                            }
                            else
                            {
                                evaluator = (IDocumentToPointsAdapter)Activator.CreateInstance(Type.GetType(config.PreCompiledType));
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }

                    // Only rules with a working evaluator enter both collections, so GetPoints
                    // never meets a missing key.
                    if (evaluator != null)
                    {
                        Evaluators.Add(config, evaluator);
                        OrderedConfigs.Add(config);
                    }
                }
            }
            OrderedConfigs = OrderedConfigs.OrderBy(x => x.Order).ToList();
        }

        private void GlobalPointSystemSettings_ConfigListChanged(object sender, EventArgs e)
        {
            CheckConfigList();
        }

        private IDocumentToPointsAdapter EvaluateExpression(IPointsCriteria criteria)
        {
            EditableBody = criteria.GetExpression();
            string sourceCode = ClassHeader + EditableBody + ClassFooter;
            try
            {
                System.Reflection.Assembly newAssembly = null;

                newAssembly = CompileSource(sourceCode);

                // Takes the first type in the compiled assembly, which is the generated Foo class.
                System.Type classType = newAssembly.GetTypes()[0];

                if (classType.GetInterface("RalnoRa.Business.IDocumentToPointsAdapter") != null)
                {
                    return (IDocumentToPointsAdapter)newAssembly.CreateInstance(classType.FullName);
                }
                else
                {
                    throw new InvalidOperationException("Class must implement RalnoRa.Business.IDocumentToPointsAdapter");
                }
            }
            catch (Exception ex)
            {
                // Compile or type errors are only logged. The null return causes CheckConfigList
                // to skip the rule.
                Log.Write(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Each evaluator recomputes from scratch with its rule's parameters. Example: rule 1
        /// (cumulative) gives 3 and rule 2 (non-cumulative) gives 5, so 8 is returned and later
        /// rules are not run. Zero or negative points never stop the loop.
        /// </summary>
        public decimal GetPoints(ItemTransactionDocument document)
        {
            decimal retVal = 0;
            foreach (PointsConfig config in OrderedConfigs)
            {
                IDocumentToPointsAdapter counter = Evaluators[config];
                IPointsCriteria criteria = config.Criteria;

                if (counter != null)
                {
                    // The evaluator keeps its total between these two calls, so CalculatePointsFor
                    // must come first.
                    counter.CalculatePointsFor(document, criteria.GetParams());
                    decimal points = counter.GetPoints();
                    if (config.AllowDecimalPoints == false)
                    {
                        // Truncates toward zero: 2.7 becomes 2 and -2.7 becomes -2.
                        points = Math.Truncate(points);
                    }
                    retVal += points;

                    if (points > 0)
                    {
                        if (config.Cumulative == false)
                        {
                            return retVal;
                        }
                    }
                }
            }

            return retVal;
        }

        public bool HasPointsConfig()
        {
            if (OrderedConfigs != null && OrderedConfigs.Count > 0)
                return true;

            return false;
        }

        /// <summary>
        /// Only System.dll and RalnoRa.NET.dll are referenced, so expressions can use only those
        /// types and the core library.
        /// </summary>
        private System.Reflection.Assembly CompileSource(string sourceCode)
        {

            CodeDomProvider provider = new CSharpCodeProvider();
            CompilerParameters cp = new CompilerParameters();

            cp.ReferencedAssemblies.Add("System.dll");

            cp.ReferencedAssemblies.Add("RalnoRa.NET.dll");
            cp.GenerateExecutable = false;

            try
            {
                CompilerResults results = provider.CompileAssemblyFromSource(cp, sourceCode);
                if (results.Errors.HasErrors)
                {
                    StringBuilder errors = new StringBuilder();
                    foreach (CompilerError error in results.Errors)
                    {
                        // Reported line numbers count from the start of the combined source,
                        // header included, not from the rule's expression.
                        errors.AppendLine("Error (" + error.ErrorNumber + "): " + error.ErrorText.Replace('\r', ' ') +
                                                            " at line " + error.Line);
                    }
                    throw new InvalidOperationException(errors.ToString());
                }
                return results.CompiledAssembly;
            }
            catch (Exception ex)
            {
                // The InvalidOperationException thrown for compile errors is caught here too, so
                // compile errors also reach the caller wrapped with the "Unknown error" prefix and
                // the full exception text.
                throw new InvalidOperationException("Unknown error: " + ex.ToString());
            }
        }

    }
}
