using System.Linq;
using System.Reflection;
using GalviVo.Game.Launch;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace GalviVo.Tests.Game
{
    /// <summary>
    /// Starts the game the way the player does: the launch scene, the bootstrap's AfterSceneLoad method, then
    /// frames, and reads the screen the runner draws.
    /// </summary>
    [Collection(UnityStandInCollection.Name)]
    public class GameLaunchTests
    {
        internal static void StartGame()
        {
            // Inactive objects are included so no runner from an earlier test survives; otherwise
            // the Assert.Single check in the first test would count two.
            foreach (MonoBehaviour behaviour in Object.FindObjectsByType<MonoBehaviour>(FindObjectsInactive.Include, FindObjectsSortMode.None))
                Object.DestroyImmediate(behaviour.gameObject);
            SceneManager.SetStartScene("GalviVoLaunch", "Assets/GalviVo/Scenes/GalviVoLaunch.unity");
            // GetMethod gives null if the method is renamed or stops being private static, and
            // Invoke then throws, so every test fails at start.
            typeof(GalviVoLaunchBootstrap)
                .GetMethod("EnsureLaunchRunnerExists", BindingFlags.Static | BindingFlags.NonPublic)
                .Invoke(null, null);
            // Until this frame has run, Host.Screen still holds the previous test's screen, or
            // nothing.
            Host.RunFrame();
        }

        internal static void Run(bool queued)
        {
            // Click, Slide and Type return false when nothing on the current screen matches, so a
            // missing control fails at its own step rather than at a later assertion.
            Assert.True(queued);
            // A Click queues two frames (mouse down, mouse up) and a Type three (text, Enter,
            // focus taken away).
            while (Host.PendingFrames > 0)
                Host.RunFrame();
            // The extra frame runs Update, Layout and Repaint wholly after the last input, so the
            // screen read next reflects its result.
            Host.RunFrame();
        }

        /// <summary>
        /// Each read builds a fresh array from the current screen; a copy kept in a local, as the
        /// last test does, stays fixed.
        /// </summary>
        internal static string[] ScreenLines => Host.Screen.Select(item => item.ToString()).ToArray();

        [Fact]
        public void TheBootstrapCreatesTheRunnerWhichDrawsTheIntroScreen()
        {
            StartGame();

            Assert.Single(Object.FindObjectsByType<GalviVoLaunchRunner>(FindObjectsInactive.Include, FindObjectsSortMode.None));
            Assert.Contains("MAIN MENU", ScreenLines);
            Assert.Contains("[Choose campaign]", ScreenLines);
        }

        [Fact]
        public void ANewCompanyStartsIn1946AndNextMonthAdvancesTheDate()
        {
            StartGame();
            Run(Host.Click("Choose campaign"));
            Run(Host.Type("Company Name", "Test Aero"));
            Run(Host.Click("Start in 1946"));

            Assert.Contains("Date: January 1946", ScreenLines);
            Assert.Contains("Company: Test Aero", ScreenLines);
            Assert.Contains(ScreenLines, line => line.Contains("*Engine Designer*"));

            Run(Host.Click("Next Month"));

            Assert.Contains("Date: February 1946", ScreenLines);
        }

        [Fact]
        public void ASavedEngineFamilyAndTypeBecomeProposalsOnTheEngineeringTab()
        {
            StartGame();
            Run(Host.Click("Choose campaign"));
            Run(Host.Type("Company Name", "Test Aero"));
            Run(Host.Click("Start in 1946"));
            Run(Host.Type("Design Name", "Test Vee"));
            // Reads compares whole text or the first line exactly, and controls win over labels,
            // so "V" picks a button or toggle reading exactly "V".
            Run(Host.Click("V"));
            Run(Host.Click("Save Engine"));
            Run(Host.Click("Airframe + Type"));
            Run(Host.Type("Family Name", "Test Family"));
            Run(Host.Click("Save Family"));
            // The two spaces must match the drawn text exactly, since matching does no trimming.
            Run(Host.Click("2  Aircraft Type"));
            Run(Host.Type("Saved Aircraft Name", "Test Courier"));
            Run(Host.Click("Save Aircraft Design"));
            Run(Host.Click("Engineering"));
            Run(Host.Click("For Approval"));

            Assert.Contains("Engine  •  Test Vee", ScreenLines);
            Assert.Contains("Family  •  Test Family", ScreenLines);
            Assert.Contains("Type  •  Test Courier", ScreenLines);
        }

        [Fact]
        public void TheWingAreaSearchFindsTheSmallestAreaThatCarriesThePayloadLimit()
        {
            StartGame();
            foreach (string button in new[] { "Choose campaign", "Start in 1946", "Save Engine", "Airframe + Type", "Save Family", "2  Aircraft Type", "Use Payload Limit" })
                Run(Host.Click(button));
            Run(Host.Type("Payload Limit (kg)", "5"));
            // The expected texts use a comma decimal mark and space-grouped thousands, as the game
            // draws them.
            Run(Host.Click("Set Smallest Wing Area for Payload Limit"));

            // The type's range runs from 7,8 to 11,8 m2, so a 5 m2 step from 7,8 passes its end,
            // and 7,8 m2 carries no payload.
            Assert.Contains("Type Wing Area (m2): 8,8", ScreenLines);
        }

        [Fact]
        public void AircraftBuiltInTheFactoryAreDeliveredToACommercialContractAndJoinTheFleet()
        {
            StartGame();
            // Each Click takes the first matching control on the screen as it is then, so the
            // repeated "Approve" presses act on whatever is first after each previous one.
            foreach (string button in new[]
            {
                "Choose campaign", "Start in 1946", "Radial", "Reset Parameters", "Save Engine", "Airframe + Type", "Save Family", "2  Aircraft Type",
                "Save Aircraft Design", "Engineering", "For Approval", "Approve", "Approve", "Approve", "Factory",
                "+ Build Factory", "Build Small — $80 000 000", "Engine Factories", "+ Build Factory", "Build Small — $40 000 000",
            })
                Run(Host.Click(button));
            // Months pass through NextMonths so any completions popup is closed and the following
            // clicks reach the main screen.
            NextMonths(18);
            foreach (string button in new[] { "Aircraft Factories", "Approve and Install Equipment", "Engine Factories", "Approve Equipment and Stock Targets" })
                Run(Host.Click(button));
            NextMonths(4);
            Run(Host.Click("Contracts"));
            Run(Host.Click("Ready"));
            Run(Host.Click("Deliver 34 Units"));

            // 34 of the units in stock went to the contract, leaving the 6 counted on the next
            // line.
            Assert.Contains(ScreenLines, line => line.StartsWith("Delivered 34 units to Capital Airways. Delivered from: 34x Prototype Aircraft."));
            Assert.Contains("Warehouse Units: 6", ScreenLines);

            Run(Host.Click("My Machines"));
            Run(Host.Click("Operating Fleet"));

            Assert.Contains("[Prototype Aircraft · 34 active / 34 delivered]", ScreenLines);

            // The line's engines come from the motor plants, so its labor is the airframe work alone.
            foreach (string button in new[] { "Factory", "Aircraft Factories", "Show Production Economics" })
                Run(Host.Click(button));
            Assert.Contains("Labor per aircraft: 262,8 MD → 262,8 MD", ScreenLines);
        }

        [Fact]
        public void ALoanAndTheMonthsAfterItComeBackWhenTheSavedCompanyIsContinued()
        {
            StartGame();
            Run(Host.Click("Choose campaign"));
            Run(Host.Type("Company Name", "Test Aero"));
            Run(Host.Click("Start in 1946"));
            Run(Host.Click("Finance"));
            Run(Host.Click("Loan schedule / borrowing →"));
            Run(Host.Type("Amount", "20 000 000"));
            Run(Host.Click("Take Loan"));
            NextMonths(3);
            // Single fails if no line, or more than one, starts this way; the exact text is kept
            // to compare after reloading.
            string cash = ScreenLines.Single(line => line.StartsWith("Cash: $"));
            string loan = ScreenLines.Single(line => line.StartsWith("Outstanding $"));
            Run(Host.Click("Save and Exit"));

            // Starting again destroys the running game, so everything asserted next must come back
            // from the save written by Save and Exit.
            StartGame();
            Run(Host.Click("Continue"));

            // January 1946 plus the three months passed gives April 1946.
            Assert.Contains("Date: April 1946", ScreenLines);
            Assert.Contains("Company: Test Aero", ScreenLines);
            Assert.Contains(cash, ScreenLines);
            Assert.Contains(loan, ScreenLines);
            Run(Host.Click("Historical Archive"));
            Assert.Contains("March 1946 - Air Forces Demobilise", ScreenLines);
        }

        [Fact]
        public void AMarketLockedAtTheHistoricalStartIsNotAvailableInTheDemandReportUntilItsEventFires()
        {
            StartGame();
            Run(Host.Click("Choose campaign"));
            Run(Host.Click("Start in 1946"));
            Run(Host.Click("Demand"));
            // January 1946 plus 86 months is March 1953: 84 months reach January 1953 and two more
            // reach March.
            NextMonths(86);

            Assert.Contains("Date: March 1953", ScreenLines);
            // SkipWhile drops the lines before the heading, so ElementAt(1) is the line just after
            // it; it throws if the heading is not drawn.
            Assert.Equal("Not yet available", ScreenLines.SkipWhile(line => line != "[Turboprop Regional]").ElementAt(1));

            NextMonths(1);

            Assert.Contains("Date: April 1953", ScreenLines);
            Assert.Equal("Available", ScreenLines.SkipWhile(line => line != "[Turboprop Regional]").ElementAt(1));
        }

        [Fact]
        public void TheEngineDesignerSavesATwelveCylinderRadialAndRefusesATwelveCylinderInline()
        {
            StartGame();
            Run(Host.Click("Choose campaign"));
            Run(Host.Click("Start in 1946"));
            // The engine type shown first refuses twelve cylinders, so the field keeps 4; after
            // choosing Radial the same entry is saved.
            Run(Host.Type("Number Of Cylinders", "12"));

            Assert.Contains("Number Of Cylinders: 4", ScreenLines);

            Run(Host.Click("Radial"));
            Run(Host.Type("Design Name", "Test Radial"));
            Run(Host.Type("Number Of Cylinders", "12"));
            Run(Host.Click("Save Engine"));

            Assert.Contains("Test Radial | Radial 12c", ScreenLines);
        }

        [Fact]
        public void AcceptingTheEmergencyLoanBooksTheWholeDebtAndRaisesCashByTheProceeds()
        {
            StartGame();
            foreach (string button in new[]
            {
                "Choose campaign", "Start in 1946", "Factory", "+ Build Factory", "Build Large — $720 000 000", "Headquarters",
                "Intensive", "Build Level 1 | $20 000 000 | 12 months",
            })
                Run(Host.Click(button));
            NextMonths(4);
            // The factory and headquarters spending leave cash at minus 2 000 000 with the
            // emergency offer shown.
            Assert.Contains("Cash: $-2 000 000 (disabled)", ScreenLines);
            Assert.Contains("Cash received: $11 000 000", ScreenLines);

            Run(Host.Click("Accept Emergency Financing"));
            Run(Host.Click("Finance"));
            Run(Host.Click("Assets & Debt"));
            Run(Host.Click("Loans and repayment"));

            string[] lines = ScreenLines;
            // Accepting adds the 11 000 000 proceeds: -2 000 000 + 11 000 000 = 9 000 000.
            Assert.Contains("Cash: $9 000 000", lines);
            // The principal is shown on the line right after its caption.
            Assert.Equal("[11,55 m $]", lines[System.Array.IndexOf(lines, "Loan principal outstanding") + 1]);
            Assert.Contains(lines, line => line.StartsWith("Outstanding $11 550 000 / $11 550 000"));
            // The balance check adds up: 11,55 + 737,45 = 749,00.
            Assert.Contains("✓ Assets 749,00 m $ = liabilities 11,55 m $ + equity 737,45 m $", lines);
        }

        /// <summary>Closes the monthly completions popup, which holds the screen until Continue.</summary>
        private static void NextMonths(int months)
        {
            // Each month is one Next Month click, run until its queued frames are done.
            for (int i = 0; i < months; i++)
            {
                Run(Host.Click("Next Month"));
                // Checked every month, so a popup raised in any month is closed before the next
                // click; left open, it would hide Next Month and Run would fail.
                if (ScreenLines.Contains("[Continue]"))
                    Run(Host.Click("Continue"));
            }
        }
    }
}
