/*
 * Two kinds of numeric input; Double is zero and therefore the default.
 */
using System;
using System.ComponentModel.Design;
using System.Windows.Forms;

namespace Jam.Forms
{
    public enum NumberInputTypes
    {
        Double,
        Integer
    }
}
