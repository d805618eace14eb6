// Stands in for Unity Test Tools' result state, named by ITestResult.
namespace UnityTest
{
	public enum TestResultState
	{
	}
}
