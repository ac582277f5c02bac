MODULE PartProcs
    ! Part and menu routines of task T_ROB2.
    PROC main()
        ! Production loop.
    ENDPROC

    PROC PartBoth()
        TPWrite "Part for both robots, right";
    ENDPROC

    PROC PartC()
        TPWrite "Part C";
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
