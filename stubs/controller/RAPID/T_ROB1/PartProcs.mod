MODULE PartProcs
    ! Part and menu routines of task T_ROB1.
    PROC main()
        ! Production loop.
    ENDPROC

    PROC PartA()
        TPWrite "Part A";
    ENDPROC

    PROC PartB()
        TPWrite "Part B";
    ENDPROC

    PROC PartBoth()
        TPWrite "Part for both robots, left";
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
