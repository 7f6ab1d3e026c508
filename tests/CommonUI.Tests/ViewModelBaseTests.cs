/*
 * Tests the view-model base classes through two small subclasses at the end. ValidatedViewModel
 * reports an error and invalidity exactly while the base's NeedToValidateFields flag is set, and
 * it exposes the protected severity converter. Summary takes its admin-related answers from its
 * constructor. The tests then watch the base's properties and PropertyChanged notifications as the
 * flag or IsConfigured changes.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Intel.EVLEVIA.Common.Contracts;
using Intel.EVLEVIA.Common.UI;
using Intel.EVLEVIA.Common.UI.ViewModels;
using Intel.EVLEVIA.ServiceManager.Common;
using Xunit;

namespace Intel.EVLEVIA.Common.UI.Tests
{
    /// <summary>
    /// The view-model base rules: validation that starts with the first save, the status a
    /// severity maps to, and when a summary offers setup and shows its tasks.
    /// </summary>
    public class ViewModelBaseTests
    {
        [Fact]
        public void FieldsAreValidatedOnlyAfterInvalidateFields()
        {
            var viewModel = new ValidatedViewModel();
            var notified = new List<string>();
            viewModel.PropertyChanged += (sender, e) => notified.Add(e.PropertyName);

            Assert.True(viewModel.IsValid);
            Assert.Null(viewModel["Name"]);

            viewModel.InvalidateFields();

            Assert.False(viewModel.IsValid);
            Assert.Equal("required", viewModel["Name"]);
            Assert.Contains("IsValid", notified);
        }

        /// <summary>
        /// None and Normal both map to Normal, and each other level maps to the status of the same
        /// name.
        /// </summary>
        [Theory]
        [InlineData(SeverityLevel.None, ApplicationStatus.Normal)]
        [InlineData(SeverityLevel.Normal, ApplicationStatus.Normal)]
        [InlineData(SeverityLevel.Warning, ApplicationStatus.Warning)]
        [InlineData(SeverityLevel.Error, ApplicationStatus.Error)]
        [InlineData(SeverityLevel.Critical, ApplicationStatus.Critical)]
        public void SeverityMapsToTileStatus(SeverityLevel level, ApplicationStatus expected)
        {
            Assert.Equal(expected, new ValidatedViewModel().StatusOf(level));
        }

        /// <summary>
        /// Setup is offered unless an administrator is required and the user is not one.
        /// </summary>
        [Theory]
        [InlineData(false, false, true)]
        [InlineData(true, true, true)]
        [InlineData(true, false, false)]
        public void SetupNeedsAnAdministratorOnlyWhenRequired(bool adminRequired, bool userIsAdmin, bool expected)
        {
            var summary = new Summary(adminRequired, userIsAdmin);

            Assert.Equal(expected, summary.CanRunSetup);
        }

        [Fact]
        public void SummaryShowsItsTasksOnceConfigured()
        {
            // ShowApplicationSummary follows IsConfigured, and setting IsConfigured also raises
            // its change notification.
            var summary = new Summary(false, false);
            var notified = new List<string>();
            summary.PropertyChanged += (sender, e) => notified.Add(e.PropertyName);

            Assert.False(summary.ShowApplicationSummary);
            summary.IsConfigured = true;

            Assert.True(summary.ShowApplicationSummary);
            Assert.Contains("ShowApplicationSummary", notified);
        }

        /// <summary>
        /// Both answers depend only on NeedToValidateFields, so the test sees exactly when the base
        /// sets it.
        /// </summary>
        private class ValidatedViewModel : ViewModelBase
        {
            public override string this[string columnName]
            {
                get { return NeedToValidateFields ? "required" : null; }
            }

            public override bool IsValid
            {
                get { return !NeedToValidateFields; }
            }

            public ApplicationStatus StatusOf(SeverityLevel level)
            {
                return SeverityToStatusConverter(level);
            }
        }

        /// <summary>
        /// SetupCommand returns null, since the tests observe only CanRunSetup and
        /// ShowApplicationSummary.
        /// </summary>
        private class Summary : StatusViewModelBase<object>
        {
            private readonly bool _adminRequired;
            private readonly bool _userIsAdmin;

            public Summary(bool adminRequired, bool userIsAdmin)
            {
                _adminRequired = adminRequired;
                _userIsAdmin = userIsAdmin;
            }

            public override ICommand SetupCommand
            {
                get { return null; }
            }

            public override bool IsAdminRequired
            {
                get { return _adminRequired; }
            }

            public override bool IsUserLocalAdmin
            {
                get { return _userIsAdmin; }
            }
        }
    }
}
