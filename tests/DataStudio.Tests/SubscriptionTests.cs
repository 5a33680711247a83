/*
 * Checks how a ConnectedModel turns a subscription and a system state into its subscription flags
 * and its segment check. Answer builds the SubscriptionDto by round-tripping an anonymous object
 * with snake_case names through Newtonsoft.Json, so the DTO's JSON mapping is part of every test.
 * Each test sets only the subscription and the state on a fresh model before reading its
 * properties.
 */
using System;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.DataTransferObjects;
using DataStudio.Models.Connection;
using DataStudio.Support;
using Newtonsoft.Json;
using Xunit;

namespace DataStudio.Tests;

/// <summary>
/// The subscription rules that need no window. The subscription is given as the server answers it.
/// </summary>
public class SubscriptionTests
{
    /// <summary>
    /// Serializing and then deserializing, rather than setting properties, means a renamed JSON
    /// field on SubscriptionDto makes these tests fail.
    /// </summary>
    private static SubscriptionDto Answer(Guid plan, bool readOnly = false, int? maxSegments = null) =>
        JsonConvert.DeserializeObject<SubscriptionDto>(JsonConvert.SerializeObject(new { uuid = plan, display_name = "Plan", is_read_only = readOnly, max_project_segments = maxSegments }));

    [Theory]
    [InlineData(true, false, SystemState.Good, true, true)]
    [InlineData(false, false, SystemState.Good, false, false)]
    [InlineData(true, true, SystemState.Good, true, false)]
    [InlineData(true, false, SystemState.Expired, true, false)]
    public void OnlyKnownWritablePlansInGoodStateAreSubscribed(bool knownPlan, bool readOnly, SystemState state, bool valid, bool subscribed)
    {
        // The last supported UUID stands in for a known plan, and a fresh Guid is never in the
        // supported list.
        var plan = knownPlan ? ConnectionSupport.SupportedSubscriptionUuids[^1] : Guid.NewGuid();
        var model = new ConnectedModel { SubscriptionDto = Answer(plan, readOnly), SystemState = state };

        // Both flags are compared as one tuple. For example, a known read-only plan in Good state
        // must give (true, false): valid but not subscribed.
        Assert.Equal((valid, subscribed), (model.IsSubscriptionValid, model.IsAccountSubscribed));
    }

    [Fact]
    public void WithoutSubscription_NotSubscribed()
    {
        // No SubscriptionDto is set, so both flags must be false even in Good state.
        var model = new ConnectedModel { SystemState = SystemState.Good };

        Assert.False(model.IsSubscriptionValid || model.IsAccountSubscribed);
    }

    [Theory]
    [InlineData(null)]
    [InlineData(10)]
    public void CheckMaxSegments_WithoutLimitOrCloudProject_Passes(int? maxSegments)
    {
        // Both a missing limit and a limit of 10 must let 1000 segments through on a model that
        // has only its subscription and state set.
        var model = new ConnectedModel { SubscriptionDto = Answer(ConnectionSupport.SupportedSubscriptionUuids[0], maxSegments: maxSegments), SystemState = SystemState.Good };

        Assert.True(model.CheckMaxSegments(1000));
    }
}
