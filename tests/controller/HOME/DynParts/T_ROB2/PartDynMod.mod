MODULE PartDynMod
    ! Dynamic part module, created by the production manager view.

    PROC PartDyn()
        ! Add the part program here.
    ENDPROC
ENDMODULE
