using System;

namespace Galvira.Qif {

// QifException
//
// Thrown when QIF data cannot be interpreted.
//
public class QifException : Exception {

// Constructor
//
public QifException() {
}

} // end of class QifException
} // end of namespace Galvira.Qif
