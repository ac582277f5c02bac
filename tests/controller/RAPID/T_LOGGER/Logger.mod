MODULE Logger
    ! A normal task without production manager data: it gets no tab.
    VAR num nLogCount := 0;

    PROC main()
        nLogCount := nLogCount + 1;
    ENDPROC
ENDMODULE
