MODULE CellData
    ! Parts of task T_ROB2 (stations 3 and 4).
    ! partdata: [procedure, description, tasks, valid stations mask, PLC code, image, advanced part]
    PERS partdata pdPartBoth := ["PartBoth","Part for both robots","T_ROB1:T_ROB2",15,3,"",""];
    PERS partdata pdPartC := ["PartC","Part C","",4,11,"",""];
    ! Local procedure "module:procedure".
    PERS partdata pdPartD := ["PartProcs:PartD","Part D","",8,12,"","paSlowSeam"];
    ! Dynamic procedure "module file@procedure", the file is under HOME.
    PERS partdata pdPartDyn := ["HOME:/DynParts/T_ROB2/PartDynMod.mod@PartDyn","Dynamic part","",12,13,"",""];

    PERS partadv paSlowSeam := ["Slow seam",1];

    ! menudata: [description, image, procedure, valid stations mask, tasks, valid position
    !   (1 safe, 2 service, 3 both, 255 always), allowed after error, type (1 setup, 2 service),
    !   highest user level, block other tasks, PLC code]
    PERS menudata mdHomeAll := ["Move both robots home","","HomeAll",15,"T_ROB1:T_ROB2",1,FALSE,1,255,TRUE,0];
    PERS menudata mdPurge := ["Purge gun","","Purge",12,"",1,FALSE,1,255,FALSE,0];
    ! Highest user level 0: disabled while sgoGAP_USERLEV is 1.
    PERS menudata mdCalibSensor := ["Calibrate sensor","","CalibSensor",12,"",255,FALSE,1,0,FALSE,0];
    PERS menudata mdServicePos2 := ["#text:OPTGAP_SERVICE","","ServicePos",12,"",255,FALSE,2,255,FALSE,0];

    ! menusetupflag: [done, menudata name, priority]; this one is done, so it is not listed.
    PERS menusetupflag msfPurge := [TRUE,"mdPurge",1];

    ! Part procedures, beside their partdata.
    PROC PartBoth()
        TPWrite "Part for both robots, right";
    ENDPROC

    PROC PartC()
        TPWrite "Part C";
    ENDPROC
ENDMODULE
