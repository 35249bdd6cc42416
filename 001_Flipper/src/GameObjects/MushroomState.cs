/*
 * Declares the two states, Idle and Countdown, that MushroomState can hold.
 */
namespace Flipper.GameObjects
{
	enum MushroomState { Idle, Countdown }
}
