MODULE PartProcs
    ! Production and menu routines of task T_ROB2.
    PROC main()
        ! Production loop.
    ENDPROC

    LOCAL PROC PartD()
        TPWrite "Part D";
    ENDPROC

    PROC HomeAll()
        TPWrite "Home, right";
    ENDPROC

    PROC Purge()
        TPWrite "Purge gun";
    ENDPROC

    PROC CalibSensor()
        TPWrite "Calibrate sensor";
    ENDPROC

    PROC ServicePos()
        TPWrite "Service position, right";
    ENDPROC
ENDMODULE
