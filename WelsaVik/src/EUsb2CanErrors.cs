/// <summary>
/// Declared outside any namespace, so it is reachable without a using directive. Values are
/// implicit, counted from ERR_OK = 0 in declaration order: ERR_TIMEOUT is 31 and ERR_MEMORY 34.
/// Adding or moving a member renumbers every later one.
/// </summary>
public enum EUsb2CanErrors
{
    /// <summary>
    /// Zero is the only code meaning no error.
    /// </summary>
    ERR_OK,             /* No error occurred. */
    ERR_BAUDRATE,       /* Bad baud rate specified. */
    /// <summary>
    /// BUS_OFF, BUS_LIGHT and BUS_HEAVY report controller state, unlike the ERR_FRM_ codes, which
    /// report a single frame fault.
    /// </summary>
    ERR_BUS_OFF,        /* (CAN) Controller went in BUSOFF. */
    ERR_BUS_LIGHT,      /* (CAN) Error counter has reached the 'light' limit.*/
    ERR_BUS_HEAVY,      /* (CAN) Error counter has reached the 'heavy' limit.*/
    ERR_ID_ERROR,       /* (CAN) A standard (11-bit) ID received in an extended CAN frame, or vice versa. */
    ERR_INVALID_MESSAGE,/* (CAN) One of the members of the TCan structure has an unexpected value.*/
    ERR_INVALID_CHANNEL,/* (CAN) invalid Handle and invalid Board-Number specified (lv_CanOpen). */
    ERR_FIFO_EMPTY,     /* The receive-FIFO of the specified CAN channel is empty.*/
    ERR_FIFO_FULL,      /* The transmit-FIFO of the specified CAN channel is full.*/
    ERR_FIFO_SIZE,      /* An error occurred while initializing the FIFO buffers.*/
    /// <summary>
    /// In English: the program was interrupted before a FIFO element became available.
    /// </summary>
    ERR_FIFO_WAIT,      /* Programm wurde unterbrochen bevor ein FIFO Element verfuegbar ist.*/
    ERR_GENERIC,        /* An undocumented error occurred.*/
    ERR_HARDWARE,       /* The access to the hardware failed.*/
    ERR_INIT_FAIL,      /* An error occurred while initializing the driver.*/
    ERR_INIT_MISSING,   /* An function was called that requires the driver to be initialized.*/
    ERR_INIT_READY,     /* The driver is already initialized.*/
    ERR_NOT_SUPPORTED,  /* A function was called that is not implemented by the driver.*/
    ERR_OVERRUN,
    ERR_RCV_EMPTY,      /* The receive-Buffer of the specified CAN channel is empty.*/
    ERR_REGISTER_ERROR,
    ERR_TRM_FULL,       /* The transmit-Buffer of the specified CAN channel is full. */
    ERR_FRM_STUFF,      /* (CAN) Stuff error. More than 5 equal bits in a sequence have occurred in a part of a received message where this is not allowed.*/
    ERR_FRM_FORM,       /* (CAN) Form error. A fixed format part of a received frame has the wrong format.*/
    ERR_FRM_BIT1,       /* (CAN) Bit monitoring error, the CAN controller monitors the CAN bus to see if it actually is at the same level as it has just been sent  */
    ERR_FRM_BIT0,       /* (CAN) Bit monitoring error, the CAN controller monitors the CAN bus to see if it actually is at the same level as it has just been sent and recessive (1) level was supposed to be on the CAN bus but dominant (0) level was seen.*/
    ERR_FRM_CRC,        /* (CAN) CRC error. The CRC check sum of a received message was incorrect. The CRC of an incoming message does not match with the CRC calculated from the received data.*/
    ERR_LIBRARY,        /* Driver was unable to load a needed library (USB32Can Specific)*/
    ERR_PROCADDRESS,    /* Driver was unable to map a needed library function (USB32Can Specific)*/
    ERR_ONLY_ONE_INST,
    ERR_SUBDRIVER,      /* The Windows driver need to be at version 25.24 or newer*/
    ERR_TIMEOUT,        /* A function timed out while waiting for a response from a device*/
    ERR_NOT_OPEN,       /* The device needs to be opened before it can be accessed*/
    ERR_PARAMETER,      /* The parameter value is out of range*/
    ERR_MEMORY          /* Not enough memory to perform action*/
}
