/*
 * Tests the expression evaluator and the notification center. Infix strings go through
 * ExpressionParser into an expression or a delegate, which is evaluated against an optional
 * EvaluatorVariables context, with EvaluatorVariables.Instance supplying global values. The
 * notification tests cover delivery by name and by sender, removal of observers, and dropping an
 * observer that has been garbage collected. Both classes are in the "Engine" xunit collection, so
 * xunit does not run them in parallel with other tests in that collection.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Rebar.Util;
using Xunit;

[Collection("Engine")]
public class EvaluatorTests
{
	static EvaluatorTests()
	{
		EvaluatorVariables.Instance.SetVariable("Test.Level", 7);
		EvaluatorVariables.Instance.SetVariable("Test.Shadowed", 1);
		EvaluatorVariables.Instance.SetVariable("Test.Doubled", "Test.Level * 2");
		if (!EvaluatorFunctions.HasFunction("@TestCount"))
		{
			EvaluatorFunctions.AddFunction("@TestCount", (EvaluatorVariables context, string id) => context.GetContextValue<int>(id));
			EvaluatorFunctions.AddFunction("@TestMark", (EvaluatorVariables context, string id) =>
			{
				// An unset name reads as 0, so the first call for an id in a given context returns
				// 1 and marks the id, and later calls return 0.
				bool used = context["__mark_" + id] != 0;
				context.SetVariable("__mark_" + id, 1);
				return used ? 0 : 1;
			});
		}
	}

	/// <summary>
	/// Passes false to the parser, and asserts non-null, so a parse failure fails the assertion and
	/// does not throw at GetValue; a null context leaves only the globals.
	/// </summary>
	static double Eval(string infix, EvaluatorVariables context = null)
	{
		EvaluatorExpression expression = ExpressionParser.ParseInfixToExpression(infix, false);
		Assert.NotNull(expression);
		return expression.GetValue(context);
	}

	[Fact]
	public void EvaluatesConfigExpressionsWithContextThenGlobals()
	{
		var context = new EvaluatorVariables();
		context.SetVariable("FishScale", 0.5);
		context.SetVariable("FishScaleFactor", 1.5);
		context.SetVariable("Test.Shadowed", 10);

		// lerp(.75, 2, 0.5) = .75 + (2 - .75) * 0.5 = 1.375.
		Assert.Equal(1.375, Eval("@lerp(.75, 2, FishScale)", context), 9);
		Assert.Equal(4.5, Eval("3 * FishScaleFactor", context), 9);
		Assert.Equal(-4, Eval("3 + -(Test.Level) ", context), 9);
		Assert.Equal(17, Eval("Test.Level + Test.Shadowed", context), 9);
		Assert.Equal(8, Eval("Test.Level + Test.Shadowed"), 9);
		Assert.Equal(14, Eval("Test.Doubled", context), 9);
		// Names defined nowhere evaluate to 0, giving 0 * 5 + 0.
		Assert.Equal(0, Eval("Unknown.Name * 5 + Lake.lake_x"), 9);
		Assert.Equal(2.5, Eval("(1 + 4) / 2"), 9);
		Assert.Equal(1e-5, Eval("1E-05"), 12);
	}

	[Fact]
	public void FunctionsGetTheContextAndStringArguments()
	{
		var context = new EvaluatorVariables();
		context.SetContextValue("bass", 3);
		Assert.Equal(6, Eval("@TestCount(\"bass\") * 2", context), 9);
		Assert.Equal(0, Eval("@TestCount(\"\")", context), 9);
		Assert.Equal(30, Eval("@switch(2, 10, 20, 30)"), 9);
		Assert.Equal(30, Eval("@switch(9, 10, 20, 30)"), 9);
		Assert.Equal(7, Eval("@max(@abs(-7), 3)"), 9);

		EvaluatorVariables created = null;
		// GetValue(ref created) makes a context when it is given null, so both @TestMark calls
		// share it: 1 + 0 = 1.
		EvaluatorExpression marks = ExpressionParser.ParseInfixToExpression("@TestMark(\"a\") + @TestMark(\"a\")");
		Assert.Equal(1, marks.GetValue(ref created), 9);
		Assert.NotNull(created);
	}

	[Fact]
	public void ComparisonsAndLogicGiveOneOrZero()
	{
		Assert.Equal(1, Eval("Test.Level >= 7 && Test.Level < 10"), 9);
		Assert.Equal(0, Eval("Test.Level > 7 && 1"), 9);
		Assert.Equal(1, Eval("Test.Level == 3 || Test.Level != 3"), 9);
		Assert.Equal(1, Eval("2 <= 2"), 9);
		// NaN counts as false, so the conjunction is 0.
		Assert.Equal(0, Eval("NaN && 1"), 9);
		// 1 + 2 >= 1 * 2 + 1 is 3 >= 3, which is 1, and 1 == 1 is 1.
		Assert.Equal(1, Eval("1 + 2 >= 1 * 2 + 1 == 1"), 9);
	}

	[Fact]
	public void ConstantsAreDetected()
	{
		// Only literals and @floor here, so the whole tree is constant; @rand, variables and the
		// registered test function each make it non-constant.
		Assert.True(ExpressionParser.ParseInfixToExpression("1 + 2 * @floor(3.5)").IsConstant);
		Assert.False(ExpressionParser.ParseInfixToExpression("3 + @rand() * 3").IsConstant);
		Assert.False(ExpressionParser.ParseInfixToExpression("Test.Level").IsConstant);
		Assert.False(ExpressionParser.ParseInfixToExpression("@TestCount(\"x\")").IsConstant);
		Assert.Equal(8, VariableValue.ParseEquation("2 * 4").CurrentValue, 9);

		bool isConstant;
		EvaluatorFunc price = ExpressionParser.ParseInfixToSecureFunction("50", out isConstant);
		Assert.True(isConstant);
		Assert.Equal(50, price(null), 9);
		EvaluatorFunc level = ExpressionParser.ParseInfixToFunction("Test.Level * 10", out isConstant);
		Assert.False(isConstant);
		Assert.Equal(70, level(null), 9);
	}

	/// <summary>
	/// Each input must fail both parsers: empty input, a dangling operator, an unclosed bracket, an
	/// unknown function, too many arguments, a number where a string is needed and the reverse, and
	/// an unknown operator.
	/// </summary>
	[Theory]
	[InlineData("")]
	[InlineData("3 +")]
	[InlineData("(1 + 2")]
	[InlineData("@noSuchFunction(1)")]
	[InlineData("@abs(1, 2)")]
	[InlineData("@TestCount(3)")]
	[InlineData("@abs(\"x\")")]
	[InlineData("2 $ 3")]
	public void BadExpressionsParseToNull(string infix)
	{
		Assert.Null(ExpressionParser.ParseInfixToExpression(infix, false));
		bool isConstant;
		Assert.Null(ExpressionParser.ParseInfixToFunction(infix, out isConstant));
	}
}

[Collection("Engine")]
public class NotificationCenterTests
{
	class Observer
	{
		/// <summary>
		/// Shared by every instance: it counts each notification handled by any observer, which is
		/// what DeadObserverIsDropped watches.
		/// </summary>
		public static int Alive;
		public readonly List<Notification> Received = new List<Notification>();

		public void Handle(Notification note)
		{
			Received.Add(note);
			Alive++;
		}
	}

	[Fact]
	public void DeliversByNameAndSenderUntilRemoved()
	{
		var center = new NotificationCenter();
		var byName = new Observer();
		var bySender = new Observer();
		object senderA = new object(), senderB = new object();
		// byName listens to "Caught" from any sender; bySender listens only to "Caught" from
		// senderA.
		center.AddObserver(byName.Handle, "Caught");
		center.AddObserver(bySender.Handle, "Caught", senderA);

		center.PostNotification("Caught", senderB, new Dictionary<string, object> { { "fish", "bass" } });
		center.PostNotification("Escaped", senderA);
		center.PostNotification("Caught", senderA);

		// byName got both "Caught" posts (from senderB, then senderA), bySender only senderA's,
		// and "Escaped" reached neither.
		Assert.Equal(2, byName.Received.Count);
		Assert.Equal("bass", byName.Received[0].UserInfo["fish"]);
		Assert.Single(bySender.Received);
		Assert.Same(senderA, bySender.Received[0].Sender);

		center.RemoveObserver(byName, "Caught");
		center.RemoveObserver(bySender);
		center.PostNotification("Caught", senderA);
		Assert.Equal(2, byName.Received.Count);
		Assert.Single(bySender.Received);
	}

	/// <summary>
	/// Keeps the new Observer's only reference inside this frame, so after the call returns nothing
	/// in the test method holds it.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	static void AddThrowawayObserver(NotificationCenter center)
	{
		center.AddObserver(new Observer().Handle, "Caught");
	}

	[Fact]
	public void DeadObserverIsDropped()
	{
		var center = new NotificationCenter();
		AddThrowawayObserver(center);
		// Collects, lets finalizers run, and collects again before posting.
		GC.Collect();
		GC.WaitForPendingFinalizers();
		GC.Collect();

		int before = Observer.Alive;
		center.PostNotification("Caught", null);
		// A delivery to the collected observer would raise the count, so the test passes only if
		// the center does not keep the observer alive and does not call it.
		Assert.Equal(before, Observer.Alive);
	}
}
