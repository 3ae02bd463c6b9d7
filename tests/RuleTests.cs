/*
 * Checks the rules behind the jobs on plain numbers. These are the speed cap and deceleration near
 * a line's end, easing, the send delay and the text lookup. It also checks the stack send's set
 * message, its stop on a swap and its off switch.
 */
using Xunit;
using ZiplineTweaks.Example;
using ZiplineTweaks.Logic;

namespace ZiplineTweaks.Tests;

/// <summary>The rules the jobs rest on: ZiplineTweaks.Logic, and the stack send's branches.</summary>
public class RuleTests : Scene
{
    [Fact]
    public void The_end_cap_follows_the_distance_to_the_let_go_point()
    {
        Assert.Equal(15f, Speeds.BrakeCap(45f, 15f, -2f, 30f));
        // Deceleration is (45² − 15²)/(2·30) = 30. At 15 m from the let-go point the cap is √(15²
        // + 2·30·15) = √1125 ≈ 33.541, never below the game's 15 nor above the 45 maximum.
        Assert.Equal(33.541f, Speeds.BrakeCap(45f, 15f, 15f, 30f), 0.001f);
        Assert.Equal(45f, Speeds.BrakeCap(45f, 15f, 50f, 30f));
        Assert.Equal(30f, Speeds.Deceleration(45f, 15f, 30f));
    }

    [Fact]
    public void Nothing_brakes_without_a_slow_down_distance_or_for_a_rider_not_faster_than_the_game()
    {
        Assert.Equal(45f, Speeds.BrakeCap(45f, 15f, 0f, 0f));
        Assert.Equal(0f, Speeds.Deceleration(45f, 15f, 0f));
        // A rider whose maximum is not above the game's, like 10 against 15, keeps its own
        // maximum.
        Assert.Equal(10f, Speeds.BrakeCap(10f, 15f, 0f, 30f));
        Assert.Equal(0f, Speeds.Deceleration(10f, 15f, 30f));
    }

    [Fact]
    public void Easing_steps_down_at_the_braking_rate_and_stops_at_the_target()
    {
        // Going from 45 toward 15 at 30 m/s² over 0.1 s takes 3 off, and the target is never
        // passed. A higher target is reached at once, and a rate of 0 jumps straight to the
        // target.
        Assert.Equal(42f, Speeds.Eased(15f, 45f, 30f, 0.1f), 0.001f);
        Assert.Equal(15f, Speeds.Eased(15f, 16f, 30f, 0.1f));
        Assert.Equal(20f, Speeds.Eased(20f, 10f, 30f, 0.1f));
        Assert.Equal(15f, Speeds.Eased(15f, 45f, 0f, 0.1f));
    }

    [Fact]
    public void The_send_delay_is_the_time_to_cover_the_spacing_from_rest()
    {
        // √(2·4.5/9) = 1 s from rest, and no acceleration gives no delay.
        Assert.Equal(1f, Speeds.SendDelay(4.5f, 9f), 0.001f);
        Assert.Equal(0f, Speeds.SendDelay(4.5f, 0f));
    }

    [Fact]
    public void Texts_follow_the_language_part_of_the_locale_and_fall_back_to_English()
    {
        Assert.Equal("{0} oggetti mandati giù per la zipline", Texts.Get("it-IT", "StackSent"));
        Assert.Equal("{0} items sent down the zipline", Texts.Get("pt-BR", "StackSent"));
        Assert.Equal("{0} items sent down the zipline", Texts.Get(null, "StackSent"));
    }

    [Fact]
    public void A_stack_send_takes_the_set_message_stops_on_a_swap_and_can_be_turned_off()
    {
        Set(Plugin.StackSentMessage, "{0} sent!");
        Assert.Contains("[Message line, 4 s] 2 sent!", JobTests.Press(2).Log);

        // Swapping to item id 4 after the first send stops the burst at one item, with no message.
        var (sent, log) = JobTests.Press(5, () => Host.Held._heldItemId = 4);
        Assert.Single(sent);
        Assert.Contains("1 held item(s) (id 3) sent one after another; stopped: the held items were dropped, used or swapped meanwhile.", log);
        Assert.DoesNotContain("[Message line", log);

        Set(Plugin.SendWholeStack, false);
        Assert.Single(JobTests.Press(5).Sent);
    }
}
