/*
 * Checks a 16-character code by recomputing its last character from the first 15.
 * VerificaCodiceFiscale upper-cases the input and checks its length. It then passes the first 15
 * characters to CalcolaCodiceControllo. That method adds up one value per character from
 * ValoreDelCarattere and maps the total modulo 26 onto a letter from A to Z. The check passes only
 * when that letter equals the 16th character. All members are static and no state is kept between
 * calls.
 */
using System;

namespace Evdevio.Helpers
{
    public class CheckCodiceFiscale
    {

        /// <summary>
        /// Returns true only for a string that is exactly 16 characters after upper-casing and
        /// whose last character matches the computed letter. A null argument throws on ToUpper
        /// rather than returning false. Lower-case input is accepted because of the upper-casing.
        /// The computed character is always a letter, so any code ending in a digit fails.
        /// </summary>
        public static bool VerificaCodiceFiscale(string Codice)
        {

            //rende maiuscolo l'intero codice
            Codice = Codice.ToUpper();

            //controlla la lunghezza
            if (Codice.Length != 16)
                return false;

            //ora che la stringa è ok, calcolo il codice di controllo e lo confronto

            //controllo se il codice immesso è uguale al codice calcolato
            if (Codice.Substring(15, 1) == CalcolaCodiceControllo(Codice.Substring(0, 15)))
                return true;
            else
                return false;
        }


        #region calcolo del codice
        /// <summary>
        /// Returns one upper-case letter as a string. For any input length other than 15 it returns
        /// "0" instead. VerificaCodiceFiscale always passes it exactly 15 characters. Every
        /// character value is zero or more, so the total is never negative and the remainder lies
        /// between 0 and 25. Adding 65 then gives a character code from 'A' (65) to 'Z' (90).
        /// Example: a total of 53 gives 53 % 26 = 1, then 66, which is 'B'.
        /// </summary>
        private static string CalcolaCodiceControllo(string Codice)
        {

            //calcolo il totale delle lettere
            int Tot = 0;

            //rendo maiuscolo il codice
            Codice = Codice.ToUpper();

            //controllo la lunghezza del codice
            if (Codice.Length != 15)
                return "0";

            // The zero-based index i is passed as the position. So the 1st, 3rd, up to the 15th
            // character take the even-position value, and the 2nd, 4th, up to the 14th take the
            // odd-position value.
            for (int i = 0; i < Codice.Length; i++)
                Tot = Tot + ValoreDelCarattere(Codice.Substring(i, 1), i);

            //calcolo il resto della divisione del totale per 26
            Tot = Tot % 26;

            //restituico il codice corrispondente
            return Convert.ToChar(Tot + 65).ToString();
        }

        /// <summary>
        /// Looks up the value of one character, choosing between two numbers by whether its
        /// zero-based position is even or odd. Each digit shares its pair of values with a letter:
        /// 0 with A, 1 with B, and so on up to 9 with J. K to Z have pairs of their own. Any other
        /// string falls to the default and adds 0. Such a character does not make the check fail by
        /// itself.
        /// </summary>
        private static int ValoreDelCarattere(string Carattere, int Posizione)
        {

            // Every case assigns Valore before its break, so this initial 0 only matters for the
            // default branch.
            int Valore = 0;

            // The cases compare whole strings, so the argument has to be the single character that
            // Substring(i, 1) produces.
            switch (Carattere)
            {

                case "A":
                case "0":
                    // Example: 'A' or '0' adds 1 at index 0 and 0 at index 1.
                    if (Posizione % 2 == 0) 
                        Valore = 1; 
                    else 
                        Valore = 0;
                    
                    break;

                case "B":
                case "1":
                    if (Posizione % 2 == 0) 
                        Valore = 0;
                    else 
                        Valore = 1;
                    break;

                case "C":
                case "2":
                    // Example: 'C' or '2' adds 5 at index 0 but 2 at index 1.
                    if (Posizione % 2 == 0) 
                        Valore = 5; 
                    else 
                        Valore = 2;
                    break;

                case "D":
                case "3":
                    if (Posizione % 2 == 0) 
                        Valore = 7;
                    else 
                        Valore = 3;
                    break;

                case "E":
                case "4":
                    if (Posizione % 2 == 0) 
                        Valore = 9; 
                    else 
                        Valore = 4;
                    break;

                case "F":
                case "5":
                    if (Posizione % 2 == 0)
                    {
                        Valore = 13;
                    }
                    else
                    {
                        Valore = 5;
                    }
                    break;

                case "G":
                case "6":
                    if (Posizione % 2 == 0)
                    {
                        Valore = 15;
                    }
                    else
                    {
                        Valore = 6;
                    }
                    break;

                case "H":
                case "7":
                    if (Posizione % 2 == 0)
                    {
                        Valore = 17;
                    }
                    else
                    {
                        Valore = 7;
                    }
                    break;

                case "I":
                case "8":
                    if (Posizione % 2 == 0)
                    {
                        Valore = 19;
                    }
                    else
                    {
                        Valore = 8;
                    }
                    break;

                case "J":
                case "9":
                    if (Posizione % 2 == 0)
                    {
                        Valore = 21;
                    }
                    else
                    {
                        Valore = 9;
                    }
                    break;
                // From K onward only letters reach these cases, because all ten digits are matched
                // above.
                case "K":
                    if (Posizione % 2 == 0)
                    {
                        Valore = 2;
                    }
                    else
                    {
                        Valore = 10;
                    }
                    break;
                case "L":
                    if (Posizione % 2 == 0)
                    {
                        Valore = 4;
                    }
                    else
                    {
                        Valore = 11;
                    }
                    break;
                case "M":
                    if (Posizione % 2 == 0)
                    {
                        Valore = 18;
                    }
                    else
                    {
                        Valore = 12;
                    }
                    break;
                case "N":
                    if (Posizione % 2 == 0)
                    {
                        Valore = 20;
                    }
                    else
                    {
                        Valore = 13;
                    }
                    break;
                case "O":
                    if (Posizione % 2 == 0)
                    {
                        Valore = 11;
                    }
                    else
                    {
                        Valore = 14;
                    }
                    break;
                case "P":
                    if (Posizione % 2 == 0)
                    {
                        Valore = 3;
                    }
                    else
                    {
                        Valore = 15;
                    }
                    break;
                case "Q":
                    if (Posizione % 2 == 0)
                    {
                        Valore = 6;
                    }
                    else
                    {
                        Valore = 16;
                    }
                    break;
                case "R":
                    if (Posizione % 2 == 0)
                    {
                        Valore = 8;
                    }
                    else
                    {
                        Valore = 17;
                    }
                    break;
                case "S":
                    if (Posizione % 2 == 0)
                    {
                        Valore = 12;
                    }
                    else
                    {
                        Valore = 18;
                    }
                    break;
                case "T":
                    if (Posizione % 2 == 0)
                    {
                        Valore = 14;
                    }
                    else
                    {
                        Valore = 19;
                    }
                    break;
                case "U":
                    if (Posizione % 2 == 0)
                    {
                        Valore = 16;
                    }
                    else
                    {
                        Valore = 20;
                    }
                    break;
                case "V":
                    if (Posizione % 2 == 0)
                    {
                        Valore = 10;
                    }
                    else
                    {
                        Valore = 21;
                    }
                    break;
                // W and Y have the same value at either parity, so their position does not change
                // the total.
                case "W":
                    if (Posizione % 2 == 0)
                    {
                        Valore = 22;
                    }
                    else
                    {
                        Valore = 22;
                    }
                    break;
                case "X":
                    if (Posizione % 2 == 0)
                    {
                        Valore = 25;
                    }
                    else
                    {
                        Valore = 23;
                    }
                    break;
                case "Y":
                    if (Posizione % 2 == 0)
                    {
                        Valore = 24;
                    }
                    else
                    {
                        Valore = 24;
                    }
                    break;
                case "Z":
                    if (Posizione % 2 == 0)
                    {
                        Valore = 23;
                    }
                    else
                    {
                        Valore = 25;
                    }
                    break;
                // Catches anything outside A to Z and 0 to 9, such as a space or punctuation,
                // which then adds nothing to Tot.
                default:
                    Valore = 0;
                    break;
            }
            //ritorna il valore corrispondente al parametro
            return Valore;
        }
        #endregion
    }
}
