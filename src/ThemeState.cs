/*
 * The five themes are numbered 0 to 4, and Random is the last value.
 */
using System;

public enum ThemeState
{
    FineWood,
    Submarine,
    Diva,
    Hacker,
    Random,
}
