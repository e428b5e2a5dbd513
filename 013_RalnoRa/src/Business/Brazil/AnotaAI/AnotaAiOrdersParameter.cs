/*
 * Order list filters (in analysis, in production, finished), valued 0 to 2.
 */
namespace RalnoRa.Business.Brazil.AnotaAi
{
    public enum AnotaAiOrdersParameter
	{
		inAnalysis, inProduction, inFinished
	}
}
