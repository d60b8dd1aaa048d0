/*
 * Gives each seat a zero-based index: seats one to sixteen are 0 to 15, eavesdrop spots are 16 to
 * 23, and seats seventeen and eighteen are 24 and 25.
 */
using UnityEngine;

public enum ESeat
{
    /// <summary>
    /// DefaultSeat sits at -1, below the range, so an unset field, which defaults to 0, reads as
    /// SeatOne rather than DefaultSeat.
    /// </summary>
    DefaultSeat = -1,
    SeatOne = 0,
    SeatTwo = 1,
    SeatThree = 2,
    SeatFour= 3,
    SeatFive = 4,
    SeatSix = 5,
    SeatSeven = 6,
    SeatEight = 7,
    SeatNine = 8,
    SeatTen = 9,
    SeatEleven = 10,
    SeatTwelve = 11,
    SeatThirteen = 12,
    SeatFourteen = 13,
    SeatFiveteen = 14,
    SeatSixteen = 15,
    EavesdropOne = 16,
    EavesdropTwo = 17,
    EavesdropThree = 18,
    EavesdropFour = 19,
    EavesdropFive = 20,
    EavesdropSix = 21,
    EavesdropSeven = 22,
    EavesdropEight = 23,
    SeatSeventeen = 24,
    SeatEighteen = 25,
}
