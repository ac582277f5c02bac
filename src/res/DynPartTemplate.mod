MODULE {0}
    ! Dynamic part module, created by the production manager view.

    {2}PROC {1}()
        ! Add the part program here.
    ENDPROC
ENDMODULE
