MODULE PartProcs
    ! Production and menu routines of task T_ROB1.
    PROC main()
        ! Production loop.
    ENDPROC

    PROC ToolCheck()
        TPWrite "Check tool";
    ENDPROC

    PROC CleanFixture2()
        TPWrite "Clean fixture 2";
    ENDPROC

    PROC HomeAll()
        TPWrite "Home, left";
    ENDPROC

    PROC ServicePos()
        TPWrite "Service position, left";
    ENDPROC

    PROC ChangeTip()
        TPWrite "Change tip";
    ENDPROC
ENDMODULE
